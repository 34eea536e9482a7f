using SerialPortWrapper;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// Sent while the device counts the records it is about to send: valid (4) and corrupted (4) records.
    /// </summary>
    public static class RecordsCountResponse
    {
        public static bool TryParse(AdvancedResponse response, out int recordsCount, out int corruptedRecordsCount)
        {
            if (response.ResponseId == AdvancedCommand.ResponseId.RecordsCount && response.PayloadLength == 8)
            {
                recordsCount = EndianBitConverter.ToInt32(response.Payload, 0);
                corruptedRecordsCount = EndianBitConverter.ToInt32(response.Payload, 4);
                return true;
            }

            recordsCount = 0;
            corruptedRecordsCount = 0;
            return false;
        }
    }
}
