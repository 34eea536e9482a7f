using System;
using Configurator.Shared.Functional;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.Responses.AdvancedResponses.Parsers
{
    /// <summary>
    /// Reads an ICCID unlock return code from a single-byte advanced response. The response must
    /// not be null, must be valid, must have a payload length of exactly one, and its byte must be
    /// a defined IccidUnlockReturnCode. The first check that fails returns a prefixed failure;
    /// otherwise the byte is cast to the enum and returned.
    /// </summary>
    public static class IccidUnlockResponseParser
    {
        public static Result<IccidUnlockReturnCode> GetValue(AdvancedResponse response)
        {
            if (response == null)
                return Result.Fail<IccidUnlockReturnCode>(GetErrorMessage("Response is null"));

            if (!response.IsValid)
                return Result.Fail<IccidUnlockReturnCode>(GetErrorMessage("Invalid response"));

            if (response.PayloadLength != 1)
                return Result.Fail<IccidUnlockReturnCode>(
                    GetErrorMessage($"Invalid payload size. Expected 1, received {response.PayloadLength}"));

            if (!Enum.IsDefined(typeof(IccidUnlockReturnCode), response.Payload[0]))
                return Result.Fail<IccidUnlockReturnCode>(
                    GetErrorMessage($"Unknown status. Expected one from: 0, 1, received {response.Payload[0]}"));

            // Only values already checked by Enum.IsDefined reach this cast.
            return Result.Ok((IccidUnlockReturnCode)response.Payload[0]);
        }

        private static string GetErrorMessage(string error)
        {
            return "An error occured while parsing ICCID bind status ACK. " + error;
        }
    }
}
