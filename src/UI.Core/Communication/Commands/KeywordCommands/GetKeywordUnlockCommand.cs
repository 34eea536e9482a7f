/*
 * Offers a single shared instance whose bytes are the ASCII request ":sec_getunlock" with a
 * carriage return, created on the first read of Default and reused afterwards.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal sealed class GetKeywordUnlockCommand : ICommand
    {
        private static GetKeywordUnlockCommand? _default;

        private readonly byte[] _bytes;

        public static GetKeywordUnlockCommand Default => _default ??= new GetKeywordUnlockCommand();

        private GetKeywordUnlockCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":sec_getunlock\r");
        }

        public byte[] Bytes => _bytes;
    }
}
