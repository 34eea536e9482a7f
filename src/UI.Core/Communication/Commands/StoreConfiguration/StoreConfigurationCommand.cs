/*
 * Carries the ASCII save request ":cfg_save" with a carriage return; Default lazily caches one
 * instance, though the public constructor also lets callers build separate ones with identical
 * bytes.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.StoreConfiguration
{
    public sealed class StoreConfigurationCommand : ICommand
    {
        private static StoreConfigurationCommand? _default;
        
        private readonly byte[] _bytes;

        public static StoreConfigurationCommand Default => _default ??= new StoreConfigurationCommand();
        
        public StoreConfigurationCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":cfg_save\r");
        }

        public byte[] Bytes => _bytes;
    }
}
