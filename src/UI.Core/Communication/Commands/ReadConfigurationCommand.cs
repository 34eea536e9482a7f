/*
 * Provides one lazily created instance whose ASCII bytes are the configuration read request
 * ":cfg_getcfg" followed by a carriage return, reused on every read of Default.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class ReadConfigurationCommand : ICommand
    {
        private static ReadConfigurationCommand? _default;
        private readonly byte[] _bytes;

        public static ReadConfigurationCommand Default => _default ??= new ReadConfigurationCommand();

        private ReadConfigurationCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":cfg_getcfg\r");
        }

        public byte[] Bytes => _bytes;
    }
}
