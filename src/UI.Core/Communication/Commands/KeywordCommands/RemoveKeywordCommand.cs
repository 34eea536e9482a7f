/*
 * Offers one shared instance carrying the parameterless ASCII request ":sec_removekey" and its
 * carriage return; the private constructor leaves Default as the only source.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal sealed class RemoveKeywordCommand : ICommand
    {
        private static RemoveKeywordCommand? _default;

        private readonly byte[] _bytes;

        public static RemoveKeywordCommand Default => _default ??= new RemoveKeywordCommand();

        private RemoveKeywordCommand()
        {
            _bytes = Encoding.ASCII.GetBytes(":sec_removekey\r");
        }

        public byte[] Bytes => _bytes;
    }
}
