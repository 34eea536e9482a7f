/*
 * Supplies a shared instance whose ASCII bytes are ".log:0" plus a carriage return; the private
 * constructor leaves Default as the only way to obtain one.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class DisableLogCommand : ICommand
    {
        private readonly byte[] _bytes;

        public byte[] Bytes => _bytes;

        private static DisableLogCommand? _default;

        public static DisableLogCommand Default => _default ??= new DisableLogCommand();

        private DisableLogCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(".log:0\r");
        }
    }
}
