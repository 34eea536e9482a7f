/*
 * Adds to the connection manager the steps that send requests over the link and turn raw replies
 * into typed results. GetLogInIds and ExitBlueNrgTranspMode write a command and then wait for the
 * matching reply; the second holds the shared semaphore for its whole exchange so other link
 * traffic cannot interleave with it. The static helpers only convert a received Response into
 * Maybe or Result values by delegating to the response parser classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using Configurator.Shared.Helpers;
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
            var createRequestLoginListIdCommand = _commandFactory.CreateCommand(
                CommandId.RequestLoginListIds,
                0);

            // The factory may return no command, which becomes a failure before anything is
            // written.
            if (createRequestLoginListIdCommand.HasNoValue)
            {
                return Result.Fail<ICollection<ulong>>("Error creating RequestLoginListIds command.");
            }

            var requestLoginListIdCommand = createRequestLoginListIdCommand.Value;

            var written = await Link.WriteAsync(requestLoginListIdCommand, cancellationToken);
            if (written.IsFailure)
            {
                return Result.Fail<ICollection<ulong>>(written.Error);
            }

            // Reads the reply identified by LoginIDListSend; it is reached only after the write
            // above succeeded.
            var responseResult = await AdvancedReadInternal(
                requestLoginListIdCommand,
                ResponseId.LoginIDListSend,
                cancellationToken);

            if (responseResult.IsFailure)
            {
                return Result.Fail<ICollection<ulong>>("Error creating RequestLoginListIds command.");
            }

            // Parsing of the id list is left to LogInListResponseHandler.
            return LogInListResponseHandler.HandleResponse(responseResult.Value);
        }
        public async Task<Result> ExitBlueNrgTranspMode(CancellationToken cancellationToken)
        {
            // Holds the shared semaphore across all retries so each write stays paired with its
            // read; the finally block releases it on every exit path, including exceptions.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try {
                Result<Response> response = default;
                // Up to three attempts; each writes the command and, only if the write succeeds,
                // reads until the Enter key code byte within the Timeout limit.
                for (var i = 0; i < 3; i++)
                {
                    response = await Link.WriteAsync(ExitTranspModeCommand.Default, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension
                            .ExecuteWithTimeout<Response>(token => Link.ReadAsync(token, (byte)KeyCode.Enter), Timeout, "Exit transparent mode timeout", cancellationToken)
                            .ToResult("Failed to exit transparent mode"))
                        .ConfigureAwait(false);

                    // A reply counts only when its text contains the expected phrase; any other
                    // reply leads to another attempt.
                    if (response.IsSuccess && response.Value.Text.Contains(ExitTranspModeCommand.Response))
                    {
                        return Result.Ok();
                    }
                }
                
                // After three misses, the last error is reported, or a generic message when the
                // last exchange succeeded but carried the wrong text.
                return Result.Fail(response.IsFailure ? response.Error : "Failed to exit transparent mode");
            }
            finally {
                _semaphore.Release();
            }
        }

        internal static Maybe<DeviceInfo> GetDeviceInfo(Response? response) => response.ToResult().OnSuccess(InfoResponse.GetResponseValues);

        internal static Maybe<string> GetBleInfo(Response? response) => response.ToResult().OnSuccess(InfoResponse.GetBlueNrgInfo);
        
        /// <summary>
        /// Adds an explicit null check before parsing configuration values, failing with "Corrupted
        /// response".
        /// </summary>
        internal static Maybe<List<ResponseValue>> GetResponseValues(Response? response)
        {
            return response.ToResult()
                .Ensure(responseDefault => responseDefault != null, "Corrupted response")
                .OnSuccess(ReadConfigurationResponse.GetResponseValues);
        }

        /// <summary>
        /// Takes the first parsed value and reads it as an int through its ToString text; an empty
        /// value list fails with a message, while non-numeric text makes int.Parse throw.
        /// </summary>
        internal static Result<int> GetOperationResult(Response? response)
        {
            return response.ToResult()
                .OnSuccess(SetParametersResponse.GetResponseValues)
                .Ensure(responseValues => responseValues.Count > 0, "Invalid SETPARAM_RESULT response")
                .OnSuccess(responseValues => responseValues.FirstOrDefault().Value)
                .OnSuccess(value => int.Parse(value.ToString()));

        }
        
        /// <summary>
        /// Delegates the parsing of SIM operation details to SimOperationResponse.
        /// </summary>
        internal static Maybe<SimOperationInfo> GetSimOperationInfo(Response? response)
        {
            return response.ToResult()
                .OnSuccess(responseDefault => SimOperationResponse.GetResponseValues(responseDefault));
        }
        
        /// <summary>
        /// Wraps the parsed advertise values in a successful Result; no check on the response
        /// happens here.
        /// </summary>
        internal static Result<List<ResponseValue>> GetBleAdvertiseInfo(AdvancedResponse? response) => Result.Ok(BleDiscoverResponse.GetValues(response));
    }
}
