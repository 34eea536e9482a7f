/*
 * Provides one shared instance carrying the ASCII query ":cfg_info:?" with a trailing carriage
 * return, built once when Default is first read.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class InfoCommand : ICommand
    {
        private readonly byte[] _bytes;
        private static InfoCommand? _default;

        public static InfoCommand Default => _default ??= new InfoCommand();

        private InfoCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":cfg_info:?\r");
        }

        public byte[] Bytes => _bytes;
    }
}
