/*
 * Builds a login request from one keyword, formatted with the invariant culture into
 * ":sec_login:<keyword>" and a carriage return, then stored as ASCII bytes; the keyword stays
 * readable through Keyword.
 */
using System.Globalization;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal sealed class EnterKeywordCommand : ICommand
    {
        private readonly byte[] _bytes;
        private readonly string _keyword;

        public EnterKeywordCommand(string keyword)
        {
            _keyword = keyword;

            _bytes = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, ":sec_login:{0}\r", keyword));
        }

        public string Keyword => _keyword;

        public byte[] Bytes => _bytes;
    }
}
