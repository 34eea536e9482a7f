/*
 * Wraps an unlock code into the ASCII request ":sec_unlock:<code>" with a carriage return; the
 * field is assigned first because the interpolation reads it through UnlockCode.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal class UnlockCommand : ICommand
    {
        private readonly byte[] _bytes;
        private readonly string _unlockCode;

        public UnlockCommand(string unlockCode)
        {
            _unlockCode = unlockCode;
            
            _bytes = Encoding.ASCII.GetBytes($":sec_unlock:{UnlockCode}\r");
        }

        public string UnlockCode => _unlockCode;
        public byte[] Bytes => _bytes;
    }
}
