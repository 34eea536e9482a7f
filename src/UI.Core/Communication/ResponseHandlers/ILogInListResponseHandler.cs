/*
 * Turns an IAdvancedResponse into a Result wrapping the ulong login id collection that GetLogInIds
 * also returns.
 */
using Configurator.Shared.Functional;
using System.Collections.Generic;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.ResponseHandlers
{
    public interface ILogInListResponseHandler
    {
        Result<ICollection<ulong>> HandleResponse(
            IAdvancedResponse response);
    }
}
