/*
 * Pairs a chunk's identifier with its bytes; DownloadItem orders and checks the chunks by that
 * identifier.
 */
namespace UI.Core.Communication
{
    public sealed class DownloadChunk
    {
        public DownloadChunk(uint id, byte[] data)
        {
            Id = id;
            Data = data;
        }

        public uint Id { get; }

        public byte[] Data { get; }
    }
}
