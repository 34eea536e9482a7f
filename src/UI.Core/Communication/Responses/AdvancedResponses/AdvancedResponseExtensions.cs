/*
 * Turns raw responses into advanced responses and checks them against the response ids a caller
 * expects. A mismatch becomes a failed Result that names the id actually received.
 */
using System.Linq;
using Configurator.Shared.Functional;
using SerialPortWrapper;
using ResponseId = UI.Core.Helpers.Enums.AdvancedCommand.ResponseId;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public static class AdvancedResponseExtensions
    {
        public static Result<AdvancedResponse> ToAdvancedResponse(this Response response, ResponseId[] expected)
        {
            // The frame is parsed before the check so that the error message can name the received
            // id.
            var advancedResponse = new AdvancedResponse(response.Bytes);
            // An empty expected array rejects every response.
            return expected.Contains(advancedResponse.ResponseId)
                ? Result.Ok(advancedResponse)
                : Result.Fail<AdvancedResponse>($"Unexpected response {advancedResponse.ResponseId}");
        }

        /// <summary>
        /// How many more frames follow the expected acknowledgement.
        /// </summary>
        public static Result<int> ToAdditionalResponsesCount(this AdvancedResponse response, ResponseId expected) =>
            response.ResponseId == expected && AckResponse.TryParse(response, out var count)
                ? Result.Ok(count)
                : Result.Fail<int>($"No responses count in {response.ResponseId}");
    }
}
