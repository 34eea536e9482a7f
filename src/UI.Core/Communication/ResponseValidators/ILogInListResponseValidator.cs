/*
 * Decides whether an IAdvancedResponse is acceptable as a login list reply, returning only a bool.
 */
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.ResponseValidators
{
    public interface ILogInListResponseValidator
    {
        bool IsValid(IAdvancedResponse response);
    }
}
