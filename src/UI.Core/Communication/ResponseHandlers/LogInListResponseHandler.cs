/*
 * Turns a login-list response into a collection of ulong ids. The injected validator must accept
 * the response first; a rejected response gives a failed Result without touching the payload. The
 * payload is then cut into 8-byte pieces, which the injected parser turns into ids.
 */
using System;
using System.Collections.Generic;
using Configurator.Shared.Functional;
using Configuration.Generator.Extensions;
using UI.Core.Communication.ResponseParsers;
using UI.Core.Communication.ResponseValidators;
using UI.Core.Communication.Responses.AdvancedResponses;

namespace UI.Core.Communication.ResponseHandlers
{
    public class LogInListResponseHandler : ILogInListResponseHandler
    {
        private readonly ILogInListResponseValidator _validator;
        private readonly ILogInListResponseParser _responseParser;

        public LogInListResponseHandler(ILogInListResponseValidator validator, ILogInListResponseParser responseParser)
        {
            // Both dependencies are required; a null argument throws at construction rather than
            // at the first HandleResponse call.
            _validator = validator ?? throw new ArgumentNullException(nameof(validator), "Validator must be specified.");
            _responseParser = responseParser ?? throw new ArgumentNullException(nameof(responseParser), "Response parser must be specified");
        }

        public Result<ICollection<ulong>> HandleResponse(IAdvancedResponse response)
        {
            if (!_validator.IsValid(response))
            {
                return Result.Fail<ICollection<ulong>>("Error. LoginListIds response not valid.");
            }
                
            // Eight bytes per piece, one for each ulong id; a 24-byte payload gives three pieces.
            var responsePayloadBytesList = response.Payload.Split(8);

            return Result.Ok(_responseParser.ParseIds(responsePayloadBytesList));
        }
    }
}
