using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal sealed class ChangeKeywordCommand : ICommand
    {
        private readonly byte[] _bytes;
        private readonly string _oldKeyword;
        private readonly string _keyword;

        public ChangeKeywordCommand(string oldKeyword, string keyword)
        {
            _oldKeyword = oldKeyword;
            _keyword = keyword;
            
            _bytes = Encoding.ASCII.GetBytes($":sec_changekey:{_keyword},{_oldKeyword}\r");
        }
        
        public string OldKeyword => _oldKeyword;
        public string Keyword => _keyword;
        public byte[] Bytes => _bytes;
    }
}
