using System.Collections.Generic;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// A BLE services frame lists the services as id/type/value entries, like a discovery frame.
    /// </summary>
    public sealed class BleServicesParser
    {
        private readonly AdvancedResponse _response;

        public BleServicesParser(AdvancedResponse response)
        {
            _response = response;
        }

        public List<ResponseValue> GetValue() => BleDiscoverResponse.GetValues(_response);
    }
}
