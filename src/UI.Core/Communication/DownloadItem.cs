using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace UI.Core.Communication
{
    /// <summary>
    /// File being downloaded: chunks numbered from the file chunk identifier on, each at most the max packet size.
    /// </summary>
    public sealed class DownloadItem
    {
        private readonly uint _transferredTotal;
        private readonly ushort _maxPacketSize;
        private readonly uint _fileChunkIdentifier;
        private readonly byte[] _md5HashBytes;
        private readonly SortedDictionary<uint, byte[]> _chunks = new SortedDictionary<uint, byte[]>();

        public DownloadItem(uint transferredTotal, ushort maxPacketSize, uint fileChunkIdentifier, byte[] md5HashBytes)
        {
            _transferredTotal = transferredTotal;
            _maxPacketSize = maxPacketSize;
            _fileChunkIdentifier = fileChunkIdentifier;
            _md5HashBytes = md5HashBytes;
        }

        public uint ExpectedChunkCount => _maxPacketSize == 0 ? 0 : (uint)(((long)_transferredTotal + _maxPacketSize - 1) / _maxPacketSize);

        public byte[] FileBytes => _chunks.Values.SelectMany(data => data).ToArray();

        /// <summary>
        /// Every expected chunk came, the file has the announced length and starts its MD5 with the announced bytes.
        /// </summary>
        public bool IsValid
        {
            get
            {
                byte[] fileBytes = FileBytes;
                return _chunks.Count == ExpectedChunkCount
                    && Enumerable.Range(0, (int)ExpectedChunkCount).All(i => _chunks.ContainsKey(_fileChunkIdentifier + (uint)i))
                    && fileBytes.Length == _transferredTotal
                    && MD5.HashData(fileBytes).Take(_md5HashBytes.Length).SequenceEqual(_md5HashBytes);
            }
        }

        public void AddChunk(DownloadChunk chunk)
        {
            _chunks[chunk.Id] = chunk.Data;
        }
    }
}
