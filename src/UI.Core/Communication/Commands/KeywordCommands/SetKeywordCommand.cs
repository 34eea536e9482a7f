/*
 * Encodes a keyword together with its repetition into one ASCII request and keeps both strings
 * readable.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal class SetKeywordCommand : ICommand
    {
        private readonly byte[] _bytes;
        private readonly string _keyword;
        private readonly string _keywordRepeat;

        public SetKeywordCommand(string keyword, string keywordRepeat)
        {
            _keyword = keyword;
            _keywordRepeat = keywordRepeat;
            
            // Both values are sent as given, in entry order, so "x" and "x" become
            // ":sec_setkey:x,x" plus a carriage return; no comparison of the two happens here.
            _bytes = Encoding.ASCII.GetBytes($":sec_setkey:{keyword},{keywordRepeat}\r");
        }

        public string Keyword => _keyword;
        public string KeywordRepeat => _keywordRepeat;
        public byte[] Bytes => _bytes;
    }
}
