/*
 * Accepts an advanced response as a login list only when its response id matches and its payload
 * is a non-empty whole multiple of eight bytes.
 */
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Helpers.Enums;

namespace UI.Core.Communication.ResponseValidators
{
    public class LogInListResponseValidator : ILogInListResponseValidator
    {
        public bool IsValid(IAdvancedResponse response)
        {
            // A 16-byte payload passes, while 0 or 12 bytes fail.
            return response.ResponseId == AdvancedCommand.ResponseId.LoginListIds
                && response.PayloadLength != 0
                && response.PayloadLength % 8 == 0;
        }
    }

}
