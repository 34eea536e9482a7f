namespace UI.Core.Communication.Models.FileManagement
{
    /// <summary>
    /// Upload notification request and how the file is split into data packets.
    /// </summary>
    public sealed class UploadNotificationParameters
    {
        public UploadNotificationParameters(FileManagement commandParameters, uint expectedDataPackets, int payloadChunkSize)
        {
            CommandParameters = commandParameters;
            ExpectedDataPackets = expectedDataPackets;
            PayloadChunkSize = payloadChunkSize;
        }

        public FileManagement CommandParameters { get; }

        public uint ExpectedDataPackets { get; }

        public int PayloadChunkSize { get; }
    }
}
