/*
 * Reads the count carried by an Ack response, whose payload width is 1, 2 or 4 bytes. Any other
 * width, or any other response id, yields false with a count of 0.
 */
using UI.Core.Helpers.Enums;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public static class AckResponse
    {
        public static bool TryParse(AdvancedResponse response, out int responseCount)
        {
            if (response.ResponseId == AdvancedCommand.ResponseId.Ack)
            {
                switch (response.PayloadLength)
                {
                    case 1:
                        responseCount = response.Payload[0];
                        return true;
                    case 2:
                        // A two-byte payload is read unsigned, so counts here range from 0 to
                        // 65535.
                        responseCount = EndianBitConverter.ToUInt16(response.Payload, 0);
                        return true;
                    case 4:
                        responseCount = EndianBitConverter.ToInt32(response.Payload, 0);
                        return true;
                    default:
                        responseCount = 0;
                        return false;
                }
            }

            responseCount = 0;
            return false;
        }
    }
}
