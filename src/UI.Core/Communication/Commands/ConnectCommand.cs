/*
 * Supplies a shared instance that encodes the fixed ":cfg_connect" request, terminated by a
 * carriage return, as ASCII bytes built once in the private constructor.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class ConnectCommand : ICommand
    {
        private static ConnectCommand? _default;

        public static ConnectCommand Default => _default ??= new ConnectCommand();

        private ConnectCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":cfg_connect\r");
        }

        private readonly byte[] _bytes;

        public byte[] Bytes => _bytes;
    }
}
