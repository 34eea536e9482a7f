/*
 * Pairs the "@asset_transp_off" request bytes, sent from one shared instance, with the text that a
 * successful reply must contain.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class ExitTranspModeCommand : ICommand
    {
        private readonly byte[] _bytes;

        public byte[] Bytes => _bytes;

        private static ExitTranspModeCommand? _default;

        public static ExitTranspModeCommand Default => _default ??= new ExitTranspModeCommand();

        private ExitTranspModeCommand()
        {
            _bytes = Encoding.ASCII.GetBytes("@asset_transp_off\r");
        }

        /// <summary>
        /// Matched with Contains against the reply text, so a reply with extra characters around
        /// this phrase still counts as success.
        /// </summary>
        public static string Response => "ASSET TRANSPARENT MODE OFF";
    }
}
