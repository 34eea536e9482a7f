/*
 * Holds the outcome of a file data acknowledgement: the device's return code and the packet number
 * it wants sent again.
 */
namespace UI.Core.Communication
{
    public sealed class FileDataAckNackInfo
    {
        public FileDataAckNackInfo(int returnCode, int packetNumberToResend)
        {
            ReturnCode = returnCode;
            PacketNumberToResend = packetNumberToResend;
        }

        public int ReturnCode { get; }

        public int PacketNumberToResend { get; }
    }
}
