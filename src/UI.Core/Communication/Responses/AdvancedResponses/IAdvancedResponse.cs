/*
 * Exposes a reply's raw bytes, CRC, validity flag, payload and ResponseId; because PayloadLength
 * is a ushort, it cannot exceed 65535.
 */
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public interface IAdvancedResponse
    {
        byte[] Binary { get; }

        ushort Crc { get; }

        bool IsValid { get; }

        byte[] Payload { get; }

        ushort PayloadLength { get; }

        AdvancedCommand.ResponseId ResponseId { get; }
    }
}
