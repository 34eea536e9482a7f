/*
 * Reads an ICCID bind return code from an advanced response. It checks in order for a null
 * response, an invalid response, a payload that is not exactly one byte, and a byte that is not a
 * defined IccidBindReturnCode. The first failed check returns a Result whose message carries the
 * common prefix from GetErrorMessage.
 */
using System;
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    public static class IccidBindResponseParser
    {
        public static Result<IccidBindReturnCode> GetValue(AdvancedResponse response)
        {
            if (response == null)
                return Result.Fail<IccidBindReturnCode>(GetErrorMessage("Response is null"));

            if (!response.IsValid)
                return Result.Fail<IccidBindReturnCode>(GetErrorMessage("Invalid response"));

            // The length check comes before Payload[0] is read, so the byte exists when the next
            // checks use it.
            if (response.PayloadLength != 1)
                return Result.Fail<IccidBindReturnCode>(GetErrorMessage($"Invalid payload size. Expected 1, received {response.PayloadLength}"));

            if (!Enum.IsDefined(typeof(IccidBindReturnCode), response.Payload[0]))
                return Result.Fail<IccidBindReturnCode>(GetErrorMessage($"Unknown status. Expected one from: 0, 1, received {response.Payload[0]}"));

            return Result.Ok((IccidBindReturnCode) response.Payload[0]);
        }

        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing ICCID bind status ACK. " + error;
        }
    }
}
