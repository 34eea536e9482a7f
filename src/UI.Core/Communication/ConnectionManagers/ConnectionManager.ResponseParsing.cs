using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using NLog;
using SerialPortWrapper;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Responses;
using UI.Core.Communication.Responses.AdvancedResponses;
using static UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public async Task<Result<ICollection<ulong>>> GetLogInIds(CancellationToken cancellationToken)
        {
            var createRequestLoginListIdCommmand = _commandFactory.CreateCommand(
                CommandId.RequestLoginListIds,
                0);

            if (createRequestLoginListIdCommmand.HasNoValue)
            {
                return Result.Fail<ICollection<ulong>>("Error creating RequestLoginListIds command.");
            }

            var requestLoginListIdCommmand = createRequestLoginListIdCommmand.Value;

            var written = await Link.WriteAsync(requestLoginListIdCommmand, cancellationToken);
            if (written.IsFailure)
            {
                return Result.Fail<ICollection<ulong>>(written.Error);
            }

            var responseResult = await AdvancedReadInternal(
                requestLoginListIdCommmand,
                ResponseId.LoginIDListSend,
                cancellationToken);

            if (responseResult.IsFailure)
            {
                return Result.Fail<ICollection<ulong>>("Error creating RequestLoginListIds command.");
            }

            var response = responseResult.Value;

            return LogInListResponseHandler.HandleResponse(response);
        }
        public async Task<Result> ExitBlueNrgTranspMode(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                Result<Response> response = default;
                for (var i = 0; i < 3; i++)
                {
                    response = await Link.WriteAsync(ExitTranspModeCommand.Default, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension
                            .ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, 0x0D), Timeout, "Exit transparent mode timeout", cancellationToken)
                            .ToResult("Failed to exit transparent mode"))
                        .ConfigureAwait(false);

                    if (response.IsSuccess && response.Value.Text.Contains(ExitTranspModeCommand.Response))
                    {
                        return Result.Ok();
                    }
                }
                
                return Result.Fail(response.IsFailure ? response.Error : "Failed to exit transparent mode");
            }
            finally {
                _semaphore.Release();
            }
        }

        internal static Maybe<DeviceInfo> GetDeviceInfo(Response? response) => response.ToResult().OnSuccess(InfoResponse.GetResponseValues);

        internal static Maybe<string> GetBleInfo(Response? response) => response.ToResult().OnSuccess(InfoResponse.GetBlueNrgInfo);
        
        internal static Maybe<List<ResponseValue>> GetResponseValues(Response? response)
        {
            return response.ToResult()
                .Ensure(responseDefault => responseDefault != null, "Corrupted response")
                .OnSuccess(ReadConfigurationResponse.GetResponseValues);
        }

        internal static Result<int> GetOperationResult(Response? response)
        {
            return response.ToResult()
                .OnSuccess(SetParametersResponse.GetResponseValues)
                .Ensure(responsevalues => responsevalues.Count > 0, "Invalid SETPARAM_RESULT response")
                .OnSuccess(responsevalues => responsevalues.FirstOrDefault().Value)
                .OnSuccess(value => int.Parse(value.ToString()));

        }
        
        internal static Maybe<SimOperationInfo> GetSimOperationInfo(Response? response)
        {
            return response.ToResult()
                .OnSuccess(responseDefault => SimOperationResponse.GetResponseValues(responseDefault));
        }
        
        internal static Result<List<ResponseValue>> GetBleAdvertiseInfo(AdvancedResponse? response) => Result.Ok(BleDiscoverResponse.GetValues(response));
    }
}
