using System.Collections.Generic;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    /// <summary>
    /// A status frame holds an entry count and id/type/value entries; an extended group's frame begins
    /// with the group (2 bytes) it answers.
    /// </summary>
    public static class StatusDataResponse
    {
        public static List<ResponseValue> GetValues(AdvancedResponse response, bool extended) =>
            BleDiscoverResponse.GetValues(response, extended ? 3 : 1);
    }
}
