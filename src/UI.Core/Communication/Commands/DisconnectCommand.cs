/*
 * Encodes the fixed ":cfg_disconnect" request with its carriage return terminator into ASCII once,
 * and hands out that single lazily created instance through Default.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class DisconnectCommand : ICommand
    {
        private readonly byte[] _bytes;

        public byte[] Bytes => _bytes;

        private static DisconnectCommand? _default;

        public static DisconnectCommand Default => _default ??= new DisconnectCommand();

        private DisconnectCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":cfg_disconnect\r");
        }
    }
}
