/*
 * Offers a single shared instance whose bytes are the ASCII status query ":sec_status" with a
 * carriage return, created on the first read of Default and reused afterwards.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal sealed class GetKeywordStatusCommand : ICommand
    {
        private static GetKeywordStatusCommand? _default;

        private readonly byte[] _bytes;

        public static GetKeywordStatusCommand Default => _default ??= new GetKeywordStatusCommand();

        private GetKeywordStatusCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":sec_status\r");
        }

        public byte[] Bytes => _bytes;
    }
}
