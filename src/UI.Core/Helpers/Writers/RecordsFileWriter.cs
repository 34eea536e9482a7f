using System.Collections.Generic;
using System.IO;

namespace UI.Core.Helpers.Writers
{
    /// <summary>
    /// Collects the records data as it arrives and saves it in one file.
    /// </summary>
    public sealed class RecordsFileWriter
    {
        private readonly FileInfo _fileInfo;
        private readonly List<byte> _data = new List<byte>();

        public RecordsFileWriter(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <returns>The count of bytes written so far.</returns>
        public int Write(byte[] data)
        {
            _data.AddRange(data);
            return _data.Count;
        }

        public void Save() => FileStore.Instance.Save(_fileInfo.FullName, _data.ToArray());
    }
}
