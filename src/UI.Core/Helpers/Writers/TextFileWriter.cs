/*
 * Collects text in memory through Write calls and writes nothing until Save hands the UTF-8 bytes
 * to FileStore.
 */
using System.IO;
using System.Text;

namespace UI.Core.Helpers.Writers
{
    public sealed class TextFileWriter
    {
        private readonly FileInfo _fileInfo;
        private readonly StringBuilder _text = new StringBuilder();

        public TextFileWriter(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public void Write(string text) => _text.Append(text);

        /// <summary>
        /// The buffer is never cleared, so each Save writes all text appended so far.
        /// </summary>
        public void Save() => FileStore.Instance.Save(_fileInfo.FullName, Encoding.UTF8.GetBytes(_text.ToString()));
    }
}
