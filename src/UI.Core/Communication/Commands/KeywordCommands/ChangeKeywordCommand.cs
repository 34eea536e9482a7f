/*
 * Encodes a keyword change request from the two strings given at construction and keeps both
 * readable afterwards.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.KeywordCommands
{
    internal sealed class ChangeKeywordCommand : ICommand
    {
        private readonly byte[] _bytes;
        private readonly string _oldKeyword;
        private readonly string _newKeyword;

        public ChangeKeywordCommand(string oldKeyword, string newKeyword)
        {
            _oldKeyword = oldKeyword;
            _newKeyword = newKeyword;
            
            // The new keyword precedes the old one on the wire, so old "a" and new "b" yield
            // ":sec_changekey:b,a" plus a carriage return.
            _bytes = Encoding.ASCII.GetBytes($":sec_changekey:{_newKeyword},{_oldKeyword}\r");
        }
        
        public string OldKeyword => _oldKeyword;
        public string NewKeyword => _newKeyword;
        public byte[] Bytes => _bytes;
    }
}
