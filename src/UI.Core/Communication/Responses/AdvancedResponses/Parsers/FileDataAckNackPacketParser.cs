/*
 * Reads one UploadFile response as the device's verdict on the file data sent. It returns the
 * return code together with the packet number the device wants sent again. A payload that fails to
 * parse becomes a failed Result with a prefixed message.
 */
using System;
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums.FileManagement;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Class that parses advanced responses as file data ACK/NACK: 0, 1 - received, 2 - resend a packet, 3 - data error.
    /// </summary>
    public sealed class FileDataAckNackPacketParser
    {
        private const short PacketNumberToResendId = 10;
        private const int ResendPacket = 2;
        private readonly AdvancedResponse _response;

        public FileDataAckNackPacketParser(AdvancedResponse response)
        {
            _response = response;
        }

        public Result<FileDataAckNackInfo> GetValue()
        {
            var payload = FileManagementPayload.Parse(_response, (byte)FileManagementCommand.UploadFile);
            if (payload.IsFailure)
            {
                return Result.Fail<FileDataAckNackInfo>(GetErrorMessage(payload.Error));
            }

            int returnCode = payload.Value.ReturnCode;
            object packetNumberToResend = payload.Value.Get(PacketNumberToResendId);
            // Only the resend code requires a packet number; every other code accepts its absence.
            if (returnCode == ResendPacket && packetNumberToResend == null)
            {
                return Result.Fail<FileDataAckNackInfo>(GetErrorMessage("Packet number to resend was not received"));
            }

            // Convert.ToInt32 of a missing value gives 0, so PacketNumberToResend is 0 when no
            // packet was named.
            return Result.Ok(new FileDataAckNackInfo(returnCode, Convert.ToInt32(packetNumberToResend)));
        }

        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing file data ACK. " + error;
        }
    }
}
