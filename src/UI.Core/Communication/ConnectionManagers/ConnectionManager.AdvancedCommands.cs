/*
 * Sends "advanced" protocol commands to the device over Link and reads back the replies. Nearly
 * every sending method first takes the shared _semaphore, so only one write-then-read exchange
 * runs on the link at a time. It then builds a command with _commandFactory, writes it with
 * Link.WriteAsync and reads the reply through AdvancedReadInternal. That read applies a timeout,
 * matches the reply against the expected response IDs and rejects packets whose IsValid is false.
 * Steps are chained with Result.OnSuccess, so a failed write skips the read and the first error is
 * what the caller receives. Public methods differ mainly in which command ID and payload they send
 * and in how they turn the reply payload into success or failure.
 */
#pragma warning disable CS1591

using Configurator.Shared.Functional;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Conventions;
using UI.Core.Helpers;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Extensions;
using ILink = SerialPortWrapper.ILink;
using AdvancedCommand = UI.Core.Helpers.Enums.AdvancedCommand;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : IConnectionManager
    {
        /// <summary>
        /// Reads one extended status group as a multi-packet transfer. The request is answered with
        /// an Ack whose payload gives the number of packets that follow. That many further packets
        /// are then read, each is parsed with StatusDataResponse.GetValues, and the values are
        /// joined in arrival order. For example, an Ack announcing 3 packets leads to three reads.
        /// An Ack announcing 0 returns an empty list as success.
        /// </summary>
        private async Task<Result<List<SerialPortWrapper.ResponseValue>>> GetExtendedDeviceStatusGroup(
                    AdvancedCommand.CommandId commandId, ExtendedStatusDataGroups extendedStatusDataGroup,
                    CancellationToken cancellationToken)
        {
            // This wait takes no token, so cancellation only affects the write and the reads, not
            // the wait for the semaphore.
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // The group's bytes become the command payload, so the device knows which group to
                // return.
                var groupBytes = extendedStatusDataGroup.Value();
                var maybeCommand = this._commandFactory.CreateCommand(commandId, groupBytes);

                // Send the group request
                var additionalResponsesCount = await this.Link.WriteAsync(maybeCommand.Value, cancellationToken)
                    .OnSuccess(() => this.AdvancedReadInternal(maybeCommand.Value, AdvancedCommand.ResponseId.Ack, cancellationToken))
                    .OnSuccess(response => response.ToAdditionalResponsesCount(AdvancedCommand.ResponseId.Ack)).ConfigureAwait(false);
                // A failure in the write, in the Ack read, or in turning the Ack into a count ends
                // the call here with that step's error.
                if (additionalResponsesCount.IsFailure)
                {
                    return Result.Fail<List<SerialPortWrapper.ResponseValue>>(additionalResponsesCount.Error);
                }

                Log.Debug($"Expected packets: {additionalResponsesCount.Value}");

                var responseValues = new List<SerialPortWrapper.ResponseValue>();
                // The awaited chain's result is discarded, so this flag is the only way a failed
                // read inside the loop is noticed.
                var responseFailed = false;

                // Get responses
                for (var i = 0; i < additionalResponsesCount.Value; i++)
                {
                    // The first read expects Ack, but these reads expect the command's own
                    // ExpectedResponseId.
                    await this.AdvancedReadInternal(maybeCommand.Value, cancellationToken).OnFailure(() => responseFailed = true)
                        .OnSuccess(response => Result.Ok(StatusDataResponse.GetValues(response, true))).OnSuccess(values => responseValues.AddRange(values)).ConfigureAwait(false);

                    // Any failed read, whether a timeout, an unexpected ID or an invalid packet,
                    // ends the transfer with this single message. Values gathered so far are
                    // dropped.
                    if (responseFailed)
                    {
                        return Result.Fail<List<SerialPortWrapper.ResponseValue>>("Crc failed.");
                    }
                }

                return Result.Ok(responseValues);
            }
            finally
            {
                // Releasing in finally keeps the semaphore from staying held after an early return
                // or an exception.
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Asks the device for the IDs of attached sensors and returns the reply payload as raw
        /// bytes, without parsing. LLS selects the fuel-sensor request, and every other sensor type
        /// selects the Dallas temperature request.
        /// </summary>
        public async Task<Result<byte[]>> GetSenorsIds(SensorType sensorType, CancellationToken cancellationToken)
        {
            // If the token is cancelled while waiting, the wait throws before the try block is
            // entered, so the finally does not release a slot that was never taken.
            await this._semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var cmdId = sensorType == SensorType.LLS ? AdvancedCommand.CommandId.RequestLlsFuelIds : AdvancedCommand.CommandId.RequestDallasTemperatureIds;

                // When the factory produces no command, ToTaskResult turns that into an "Invalid
                // command" failure and nothing is written.
                var commandResult = await this._commandFactory.CreateCommand(cmdId)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))).ConfigureAwait(false);

                return commandResult.IsSuccess
                    ? Result.Ok(commandResult.Value.Payload)
                    : Result.Fail<byte[]>(commandResult.Error);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Uses the format timeout listed for the current link type in the device features. When no
        /// entry exists, the overload's timeout of 0 makes AdvancedReadInternal fall back to
        /// this.Timeout.
        /// </summary>
        public Task<Result> FormatMicroSd(IDeviceFeatures deviceFeatures, CancellationToken cancellationToken) => deviceFeatures.FormatSdCardTimeouts().TryGetValue(Link.LinkType, out int timeout) ? this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.FormatSdCard, cancellationToken, timeout) : this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.FormatSdCard, cancellationToken);

        /// <summary>
        /// The reset commands succeed when the device answers with the command's expected response
        /// ID in a valid packet. The reply payload is ignored.
        /// </summary>
        public Task<Result> ResetSentData(CancellationToken cancellationToken) => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetSentTrafficData, cancellationToken);

        public Task<Result> ResetReceivedData(CancellationToken token) => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetReceivedTrafficData, token);

        public Task<Result> ResetSentSms(CancellationToken token) => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetSentSmsData, token);

        public Task<Result> ResetReceivedSms(CancellationToken token) => this.ExecuteAdvancedCommand(AdvancedCommand.CommandId.ResetReceivedSmsData, token);

        /// <summary>
        /// Treats a payload made only of zero bytes as "connected". Because All is true for an
        /// empty sequence, an empty payload also counts as success.
        /// </summary>
        public async Task<Result> CheckTsmConnection(CancellationToken cancellationToken)
        {
            var tsmConnectionResult =
                await this.ExecuteAdvancedCommandGetPayload(AdvancedCommand.CommandId.CheckTsmConnection, cancellationToken);

            if (!tsmConnectionResult.IsSuccess)
            {
                return Result.Fail(tsmConnectionResult.Error);
            }

            // Any nonzero byte in the reply means the check failed and leads to "No TSM
            // connected".
            if (tsmConnectionResult.Value.All(x => x.Equals(0)))
            {
                return Result.Ok();
            }

            return Result.Fail("No TSM connected");
        }

        /// <summary>
        /// Sends the lock code as the payload of the ResetSpecId command. The same all-zero-payload
        /// rule as the TSM check decides success.
        /// </summary>
        public async Task<Result> UnlockSimCard(string lockCode, CancellationToken cancellationToken)
        {
            var unlockCodeBytes = Helpers.Converters.StringToByteArray(lockCode);
            // A code that Converters.StringToByteArray cannot convert is rejected before the
            // semaphore or the link are touched.
            if (unlockCodeBytes == null)
            {
                Log.Error("Unable to convert lockCode to byte array");
                return Result.Fail("Failed to unlock SIM. Provided unlock code is invalid.");
            }

            var unlockSimResult = await this.ExecuteAdvancedCommandWithPayload(AdvancedCommand.CommandId.ResetSpecId, unlockCodeBytes, cancellationToken)
                    .ConfigureAwait(false);

            if (unlockSimResult.IsFailure)
            {
                return Result.Fail($"Failed to unlock SIM. {unlockSimResult.Error}");
            }

            // A nonzero byte in the reply is reported as an invalid code, even though the exchange
            // itself succeeded.
            if (unlockSimResult.Value.All(x => x.Equals(0)))
            {
                return Result.Ok();
            }

            return Result.Fail("Failed to unlock SIM. Provided unlock code is invalid.");
        }

        /// <summary>
        /// The parameter ID is narrowed to a short, so it travels as two bytes in the byte order
        /// that EndianBitConverter uses. The whole AdvancedResponse is returned for the caller to
        /// decode.
        /// </summary>
        public Task<Result<AdvancedResponse>> GetSingleParameterData(DeviceStatusParameterId parameterId, CancellationToken cancellationToken) =>
            this.ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId.LastReceivedData, SerialPortWrapper.EndianBitConverter.GetBytes((short)parameterId), cancellationToken);

        public Task<Result<AdvancedResponse>> GetIccidBindStatus(CancellationToken cancellationToken) =>
            this.ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId.GetIccidBindingStatus, Array.Empty<byte>(), cancellationToken);

        /// <summary>
        /// The activation code is ASCII-encoded, so any non-ASCII character is sent as '?'. A
        /// timeoutOverride of 0 or less means the default timeout applies.
        /// </summary>
        public Task<Result<AdvancedResponse>> BindIccid(string activationCode, int timeoutOverride, CancellationToken cancellationToken) =>
            this.ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId.BindIccid, System.Text.Encoding.ASCII.GetBytes(activationCode), timeoutOverride, cancellationToken);

        public Task<Result<AdvancedResponse>> UnlockIccid(string activationCode, int timeoutOverride, CancellationToken cancellationToken) =>
            this.ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId.UnlockIccid, System.Text.Encoding.ASCII.GetBytes(activationCode), timeoutOverride, cancellationToken);

        /// <summary>
        /// Sends a request described entirely by args and accepts either its Ack or its Nack
        /// response ID. An empty PayloadBytes selects the factory overload without a payload, so
        /// PayloadBytes must not be null.
        /// </summary>
        public async Task<Result<string>> ExecuteDynamicCommand(CancellationToken cancellationToken, StatusTransferArgs args)
        {
            await this._semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                var maybeCommand = args.PayloadBytes.Length != 0
                    ? this._commandFactory.CreateCommand(args.RequestId, args.PayloadBytes, args.ResponseTimeout, args.ResponseAckId)
                    : this._commandFactory.CreateCommand(args.RequestId, args.ResponseTimeout, args.ResponseAckId);


                var response = await this.Link.WriteAsync(maybeCommand.Value, cancellationToken)
                    .OnSuccess(() => this.AdvancedReadInternal(maybeCommand.Value, new[] { args.ResponseAckId, args.ResponseNackId }, cancellationToken))
                    .ConfigureAwait(false);

                if (response.IsSuccess)
                {
                    // Some responses can have special characters, which overwhelm ascii Encoding
                    var str = response.Value.Payload.Any(x => x > 127) ? BitConverter.ToString(response.Value.Payload) : System.Text.Encoding.ASCII.GetString(response.Value.Payload);

                    // An Ack reply returns the text as success, while a Nack reply returns the
                    // device's text as the failure message.
                    if (response.Value.ResponseId == args.ResponseAckId)
                    {
                        return Result.Ok(str);
                    }
                    else if (response.Value.ResponseId == args.ResponseNackId)
                    {
                        return Result.Fail<string>(str);
                    }
                }

                // This is reached when the write or the read failed, and it passes on that error.
                return Result.Fail<string>(response.Error);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Success here only means the write succeeded and a valid reply with the expected ID
        /// arrived. The reply payload is not returned.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommand(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await this._commandFactory.CreateCommand(commandId, payloadBytes).ToTaskResult("Invalid command")
                    .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))).ConfigureAwait(false);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// A timeoutOverride of 0 leaves the command without an override, so the read falls back to
        /// this.Timeout.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommand(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken, int timeoutOverride = 0)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await this._commandFactory.CreateCommand(commandId, timeoutOverride).ToTaskResult("Invalid command")
                    .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))).ConfigureAwait(false);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// The result reflects only the write. Nothing is read back, so any reply the device sends
        /// stays unread on the link.
        /// </summary>
        private async Task<Result> ExecuteAdvancedCommandWithoutReading(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await this._commandFactory.CreateCommand(commandId, payloadBytes).ToTaskResult("InvalidCommand").OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)).ConfigureAwait(false);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Returns just the reply payload, so callers can judge the device's answer byte by byte.
        /// </summary>
        private async Task<Result<byte[]>> ExecuteAdvancedCommandGetPayload(AdvancedCommand.CommandId commandId, CancellationToken cancellationToken, int timeoutOverride = 0)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var executionResult = await this._commandFactory.CreateCommand(commandId, timeoutOverride)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))).ConfigureAwait(false);

                if (executionResult.IsSuccess)
                {
                    return Result.Ok(executionResult.Value.Payload);
                }

                return Result.Fail<byte[]>(executionResult.Error);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Works like ExecuteAdvancedCommandGetPayload, but also sends a payload with the command.
        /// </summary>
        private async Task<Result<byte[]>> ExecuteAdvancedCommandWithPayload(AdvancedCommand.CommandId commandId, byte[] payload, CancellationToken cancellationToken, int timeoutOverride = 0)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var executionResult =
                   await this._commandFactory.CreateCommand(commandId, payload, timeoutOverride)
                       .ToTaskResult("Invalid command")
                       .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                       .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))).ConfigureAwait(false);

                if (executionResult.IsSuccess)
                {
                    return Result.Ok(executionResult.Value.Payload);
                }

                return Result.Fail<byte[]>(executionResult.Error);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Passes a timeout override of 0, which selects the default timeout.
        /// </summary>
        private async Task<Result<AdvancedResponse>> ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId commandId, byte[] payloadBytes, CancellationToken cancellationToken)
        {
            return await this.ExecuteAdvancedCommandWithResponse(commandId, payloadBytes, 0, cancellationToken);
        }

        private async Task<Result<AdvancedResponse>> ExecuteAdvancedCommandWithResponse(AdvancedCommand.CommandId commandId, byte[] payloadBytes, int timeoutOverride, CancellationToken cancellationToken)
        {
            await this._semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await this._commandFactory.CreateCommand(commandId, payloadBytes, timeoutOverride)
                    .ToTaskResult("Invalid command")
                    .OnSuccess(command => this.Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => this.AdvancedReadInternal(command, cancellationToken))).ConfigureAwait(false);
            }
            finally
            {
                this._semaphore.Release();
            }
        }

        /// <summary>
        /// Reads the reply expecting only the response ID the command itself declares.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, CancellationToken cancellationToken)
        {
            return this.AdvancedReadInternal(command, command.ExpectedResponseId, cancellationToken);
        }

        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, AdvancedCommand.ResponseId expected, CancellationToken cancellationToken)
        {
            return this.AdvancedReadInternal(command, new[] { expected }, cancellationToken);
        }

        /// <summary>
        /// Reads one packet for the command's protocol and request IDs and turns it into an
        /// AdvancedResponse whose ID must be one of expected. The expected array must hold at least
        /// one entry, because its first element is read unconditionally.
        /// </summary>
        private Task<Result<AdvancedResponse>> AdvancedReadInternal(Commands.AdvancedCommands.AdvancedCommand command, AdvancedCommand.ResponseId[] expected, CancellationToken cancellationToken)
        {
            // A positive per-command override wins over the connection-wide Timeout, and 0 or a
            // negative value means the default.
            var actualTimeout = command.TimeoutOverride > 0 ? command.TimeoutOverride : this.Timeout;
            // The message depends on the first expected ID: Ack gives "Failed to read records.",
            // while other IDs are listed, comma-separated, after "Failed to get ".
            var failureMessage = expected[0] == AdvancedCommand.ResponseId.Ack ? "Failed to read records." : "Failed to get " + string.Join(",", expected);
            // The timeout wraps only the link read. An empty read becomes failureMessage, a reply
            // not matching expected fails in ToAdvancedResponse, and a packet with IsValid false
            // fails with "CRC".
            return ResultTimeoutExtension.ExecuteWithTimeout(token => this.Link.ReadAsync(command.ProtocolId, command.RequestId, token), actualTimeout, "Read timeout", cancellationToken)
                .ToResult(failureMessage).OnSuccess(response => response.ToAdvancedResponse(expected))
                .OnSuccess(advancedResponse => advancedResponse.IsValid ? Result.Ok(advancedResponse) : Result.Fail<AdvancedResponse>("CRC"));
        }
    }
}
