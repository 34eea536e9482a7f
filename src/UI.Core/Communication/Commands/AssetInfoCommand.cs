/*
 * Holds one lazily created instance whose ASCII bytes are the fixed text "@asset_send:asset info"
 * ending in a carriage return, ready to be written to the link.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class AssetInfoCommand : ICommand
    {
        private static AssetInfoCommand? _default;

        public static AssetInfoCommand Default => _default ??= new AssetInfoCommand();

        private AssetInfoCommand()
        {
            _bytes = Encoding.ASCII.GetBytes("@asset_send:asset info\r");
        }

        private readonly byte[] _bytes;

        public byte[] Bytes => _bytes;
    }
}
