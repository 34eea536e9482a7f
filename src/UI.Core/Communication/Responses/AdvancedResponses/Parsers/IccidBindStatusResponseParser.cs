using System;
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Reads an ICCID bind status from an advanced response using the same sequence of checks: not
    /// null, valid, exactly one payload byte, and a byte defined in IccidBindStatus. The first
    /// check that fails returns a Result with the GetErrorMessage prefix; otherwise the byte is
    /// cast to the enum.
    /// </summary>
    public static class IccidBindStatusResponseParser
    {
        public static Result<IccidBindStatus> GetValue(AdvancedResponse response)
        {
            if (response == null)
                return Result.Fail<IccidBindStatus>(GetErrorMessage("Response is null"));
            
            if (!response.IsValid)
                return Result.Fail<IccidBindStatus>(GetErrorMessage("Invalid response"));

            if (response.PayloadLength != 1)
                return Result.Fail<IccidBindStatus>(GetErrorMessage($"Invalid payload size. Expected 1, received {response.PayloadLength}"));

            // Any byte without a matching IccidBindStatus member fails here instead of becoming an
            // undefined enum value.
            if (!Enum.IsDefined(typeof(IccidBindStatus), response.Payload[0]))
                return Result.Fail<IccidBindStatus>(GetErrorMessage($"Unknown status. Expected one from: 0, 1, 2, 3, 4, received {response.Payload[0]}"));

            return Result.Ok((IccidBindStatus)response.Payload[0]);
        }

        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing ICCID bind status ACK. " + error;
        }
    }
}
