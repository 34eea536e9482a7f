/*
 * Holds how an upload is split and paced: the expected number of data packets, the payload bytes
 * per packet, and a packet count tied to acknowledgements.
 */
namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class FileUploadInfo
    {
        public FileUploadInfo(uint expectedDataPackets, int payloadChunkSize, byte numberOfPacketsBeforeAck)
        {
            ExpectedDataPackets = expectedDataPackets;
            PayloadChunkSize = payloadChunkSize;
            NumberOfPacketsBeforeAck = numberOfPacketsBeforeAck;
        }

        public uint ExpectedDataPackets { get; }

        public int PayloadChunkSize { get; }

        public byte NumberOfPacketsBeforeAck { get; }
    }
}
