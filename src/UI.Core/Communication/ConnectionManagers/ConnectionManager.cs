/*
 * Runs a command-and-reply exchange with a device over an ILink, which is a serial or Bluetooth
 * link depending on the factory method used. Every public operation waits on _semaphore before
 * touching the link and releases it in a finally block; the private Internal helpers expect the
 * caller to hold it already. Most exchanges are a Result chain: write a command, read the reply
 * under ExecuteWithTimeout, then parse it with a helper from another part of this partial class,
 * and any failed step skips the rest. Connect opens the link and leaves it open for later calls,
 * Disconnect closes it, and GetDeviceInfoFromPort and GetKeywordStatus with disableLog open and
 * close it themselves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using NLog;
using SerialPortWrapper;
using UI.Core.Communication.Commands;
using UI.Core.Communication.Commands.AdvancedCommands;
using UI.Core.Communication.Commands.StoreConfiguration;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Communication.ResponseHandlers;
using UI.Core.Conventions;
using UI.Core.Helpers;
using Configurator.Shared.Helpers;
using Jalterex.Firmware;
using UI.Core.Communication.Commands.KeywordCommands;
using UI.Core.Communication.Responses;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed partial class ConnectionManager : Interfaces.IConnectionManager
    {
        /// <summary>
        /// Read timeouts as 30 * 1000 = 30000, the same unit as the 10000 passed for the asset read
        /// and the 1000 given to Task.Delay.
        /// </summary>
        private const int SerialPortReadRecordsTimeout = 30 * 1000;
        private const int BlueToothReadRecordsTimeout = 60 * 1000;
        private const int BlueToothGetConfigurationTimeout = 90 * 1000;

        private readonly Commands.AdvancedCommands.CommandFactory _commandFactory
            = new Commands.AdvancedCommands.CommandFactory();

        /// <summary>
        /// Shared by every public operation and handed to LinkGuard by LockAsync, so callers of
        /// LockAsync wait on the same semaphore as the methods below.
        /// </summary>
        private readonly AsyncSemaphore _semaphore = new AsyncSemaphore();

        /// <summary>
        /// Both factories pass SerialPortReadRecordsTimeout, so Timeout starts at 30000 for either
        /// link type; only ReadConfiguration and StoreConfiguration pick other values per link
        /// type.
        /// </summary>
        public static ConnectionManager CreateSerial() => new ConnectionManager(SerialPortWrapper.Link.SerialPort(), SerialPortReadRecordsTimeout);
        public static ConnectionManager CreateBlueTooth() => new ConnectionManager(SerialPortWrapper.Link.BlueTooth(), SerialPortReadRecordsTimeout);

        public ILogInListResponseHandler LogInListResponseHandler { get; set; }

        /// <summary>
        /// Private, so instances come only from CreateSerial or CreateBlueTooth; the log handler is
        /// fetched from ResourceLocator and can be replaced later through its setter.
        /// </summary>
        private ConnectionManager(ILink link, int timeout)
        {
            LogInListResponseHandler = ResourceLocator.GetInstance<ILogInListResponseHandler>();
            Link = link;
            Timeout = timeout;
        }

        public ILink Link { get; }
        public int Timeout { get; }

        /// <summary>
        /// Writes the connect command and accepts the reply only if its text contains
        /// "&lt;CFG_CONNECT&gt;\r", the same byte sequence the read is given; a write failure,
        /// timeout or other reply gives a failed Result. Callers must already hold _semaphore and
        /// have the link open.
        /// </summary>
        private async Task<Result> InternalConnect(CancellationToken cancellationToken)
        {
            return await Link.WriteAsync(ConnectCommand.Default, cancellationToken)
                .OnSuccess(() =>
                    ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, Encoding.ASCII.GetBytes("<CFG_CONNECT>\r")),
                            Timeout, "Connect command timeout", cancellationToken)
                        .ToResult("Failed to get connect response"))
                .Ensure(x => x.Text.Contains("<CFG_CONNECT>\r"),
                    "While connecting to device, response to 'cfg_connect' was unexpected")
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Takes _semaphore and queries an already open link; it opens and closes nothing.
        /// </summary>
        public async Task<Result<DeviceInfo>> GetDeviceInfo(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await GetDeviceInfoInternal(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Sends the info command, reads one reply within Timeout and parses it; a timeout turns
        /// into "Not connected" and a reply that does not parse into "Failed to get info".
        /// </summary>
        private Task<Result<DeviceInfo>> GetDeviceInfoInternal(CancellationToken cancellationToken)
        {
            return Link.WriteAsync(InfoCommand.Default, cancellationToken)
               .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Info command timed out", cancellationToken)
                       .ToResult("Not connected"))
               .OnSuccess(infoResponse => GetDeviceInfo(infoResponse).ToResult("Failed to get info"));
        }

        /// <summary>
        /// Wraps the whole open, query, close sequence in _semaphore so no other operation uses the
        /// link while it is briefly open.
        /// </summary>
        public async Task<Result<DeviceInfo>> GetDeviceInfoFromPort(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                return await GetDeviceInfoFromPortInternal(target, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// The reply is expected to be ResponseBase followed by ValueLength characters holding the
        /// status value.
        /// </summary>
        public async Task<Result<UartBootModeStatusType>> GetUartBootModeStatus(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var command = UartBootModeStatusCommand.Default;
                var response = await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() =>
                        ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { (byte)KeyCode.Enter }),
                                Timeout, "Timeout", cancellationToken)
                            .ToResult("Failed to get uart boot mode status"));

                if (response.IsFailure)
                {
                    Log.Error(response.Error);
                    return Result.Fail<UartBootModeStatusType>(response.Error);
                }

                // Guards the Substring below: with, say, a base of 5 characters and a value length
                // of 1, the text must be at least 6 long and characters 5..5 are parsed.
                if ( response.Value.Text.Length < command.ResponseBase.Length + command.ValueLength)
                {
                    Log.Error("Invalid uart boot mode status response received " + response.Value.Text);
                    return Result.Fail<UartBootModeStatusType>("Invalid uart boot mode status response received " + response.Value.Text);
                }

                // Enum.TryParse also accepts numeric text, so a digit string parses even if it
                // matches no named member; anything it rejects falls through to the failure below.
                if (Enum.TryParse(response.Value.Text.Substring(command.ResponseBase.Length, command.ValueLength),
                    out UartBootModeStatusType result))
                {
                    return Result.Ok(result);
                }
                
                Log.Error("Invalid uart boot mode status response received " + response.Value.Text);
                return Result.Fail<UartBootModeStatusType>("Invalid uart boot mode status response received " + response.Value.Text);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Fails at once if the link is already created, so a connection opened by Connect is never
        /// reused or closed here.
        /// </summary>
        private async Task<Result<DeviceInfo>> GetDeviceInfoFromPortInternal(string target, CancellationToken cancellationToken)
        {
            if (Link.LinkCreated)
            {
                return Result.Fail<DeviceInfo>($"Tried to get info from {target}, but link is already busy");
            }

            Log.Debug($"Connecting to {target}");

            // Turns off device logging before the info query, most likely so log output does not
            // mix with the info reply; the reply to the disable command is read and discarded.
            var deviceInfo = await Link.OpenAsync(target, cancellationToken)
            .OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
            .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Log disable timeout", cancellationToken)
                .ToResult("Not connected"))
            .OnSuccess(_ => GetDeviceInfoInternal(cancellationToken))
               .ConfigureAwait(false);

            if (deviceInfo.IsSuccess)
            {
                // Logging is switched back on only when the info query succeeded, and the result
                // of this write is not checked.
                await Link.WriteAsync(EnableLogCommand.Default, cancellationToken).ConfigureAwait(false);

                // Bluetooth firmware version is asked for only when the device reports the
                // BTManagementCmds feature, with its own fixed 10000 timeout.
                if (deviceInfo.Value.FwHwFeatures.HasFeature(FwHwFeaturesFlag.BTManagementCmds))
                {
                    var assetInfo = await Link.WriteAsync(AssetInfoCommand.Default, cancellationToken)
                        .OnSuccess(() =>
                            ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), 10000, "Asset command timed out", cancellationToken)
                                .ToResult("Not connected"))
                        .OnSuccess(infoResponse => GetBleInfo(infoResponse).ToResult("Failed to get asset info"));
                    // A failed asset query is ignored: deviceInfo stays successful and
                    // BlueFirmwareVersion keeps whatever value it had.
                    if (assetInfo.IsSuccess)
                    {
                        deviceInfo.Value.BlueFirmwareVersion = assetInfo.Value;
                    }
                }
            }

            // Closes the link whether the chain succeeded or failed, including when OpenAsync
            // itself failed.
            Link.Close();

            Log.Debug($"Finished with {target}");

            return deviceInfo;
        }

        /// <summary>
        /// Обеспечит эксклюзивный доступ к этом экземпляру соединения. Следует использовать
        /// в  using.
        /// </summary>
        public async Task<LinkGuard> LockAsync(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            return new LinkGuard(_semaphore, Link);
        }

        /// <summary>
        /// On success the link stays open for later commands; on any failure it is closed again so
        /// the next Connect starts from a closed link.
        /// </summary>
        public async Task<Result> Connect(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var linkResult = await Link.OpenAsync(target, cancellationToken).ConfigureAwait(false);
                if (linkResult.IsFailure)
                {
                    Link.Close();
                    Log.Error(linkResult.Error);
                    return linkResult;
                }

                // The link can open without the device answering, so the connect handshake is what
                // decides success.
                var connectResult = await InternalConnect(cancellationToken).ConfigureAwait(false);
                if (!connectResult.IsSuccess)
                {
                    Link.Close();
                    Log.Error(connectResult.Error);
                    return connectResult;
                }

                return Result.Ok();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// The target argument is not used; only the open link is acted on.
        /// </summary>
        public async Task<Result> Disconnect(string target, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // OnBoth closes the link whether the disconnect write succeeded or failed, and the
                // write's result is what is returned.
                return await Link.WriteAsync(DisconnectCommand.Default, cancellationToken)
                    .OnBoth(_ => Link.Close())
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Tries up to 10 times, waiting 1000 between attempts, including after the last one; with
        /// Bluetooth each read may take up to 90000, so the worst case is 10 × 90000 + 10 × 1000.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> ReadConfiguration(CancellationToken cancellationToken)
        {
            int timeoutOverride = Timeout;

            // Bluetooth gets the longer BlueToothGetConfigurationTimeout; any other link type uses
            // Timeout.
            if (Link.LinkType == LinkType.BlueTooth)
            {
                timeoutOverride = BlueToothGetConfigurationTimeout;
            }

            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                var errorMessage = string.Empty;
                for (int attempt = 0; attempt < 10; attempt++)
                {
                    // Each attempt writes the read command again and needs both the read and
                    // GetResponseValues to succeed; the first successful attempt is returned
                    // straight away.
                    var deviceParameters = await Link.WriteAsync(ReadConfigurationCommand.Default, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new byte[] { 23, 28, 20, 0, (byte)KeyCode.Enter }), timeoutOverride, "Read configuration timeout", cancellationToken).ToResult("Failed to read configuration"))
                        .OnSuccess(response => GetResponseValues(response).ToResult("Error while parsing parameters"))
                        .ConfigureAwait(false);

                    if (deviceParameters.IsSuccess)
                        return deviceParameters;

                    // Only the last attempt's error is kept, and it is the one returned after all
                    // 10 attempts fail.
                    errorMessage = deviceParameters.Error;

                    // Cancellation during this delay throws instead of returning a failed Result;
                    // the finally block still releases _semaphore.
                    await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                }

                return Result.Fail<List<ResponseValue>>(errorMessage);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Parameters are sent as one or more set-parameter commands, and the store command is sent
        /// only after every one of them is acknowledged with the expected count.
        /// </summary>
        public async Task<Result> StoreConfiguration(Dictionary<int, object> propertyEntries, 
            IDeviceFeatures deviceFeatures, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Create turns the entries into a sequence of commands, each carrying its own
                // ParameterCount to compare with the device's reply.
                var parameters = Commands.StoreConfiguration.SetParametersCommand
                    .Create(propertyEntries.Select(x => new SetParameter(x.Key, x.Value)));

                foreach (var command in parameters)
                {
                    var setParametersResult = await Link.WriteAsync(command, cancellationToken)
                        .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "SETPARAM_RESULT timeout.", cancellationToken)
                            .ToResult("SETPARAM_RESULT timeout."))
                        .OnSuccess(response => GetOperationResult(response))
                        .OnSuccess(paramCount =>
                        {
                            // The expected and reported counts are logged before the Ensure below,
                            // so a mismatch can be seen in the log; a mismatch stops the loop and
                            // nothing is stored.
                            Log.Debug("StoreConfiguration ParamCount expected: {0}, actual: {1}", command.ParameterCount, paramCount);
                        })
                        .Ensure(paramCount => paramCount == command.ParameterCount, "SETPARAM_RESULT does not match.")
                        .ConfigureAwait(false);

                    if (setParametersResult.IsFailure)
                    {
                        return setParametersResult;
                    }
                }

                // The device features may give a store timeout per link type; Timeout is used when
                // the current link type has no entry.
                var storeConfigurationTimeout = Timeout;

                if (deviceFeatures.StoreConfigurationTimeouts().TryGetValue(Link.LinkType, out var timeout))
                {
                    storeConfigurationTimeout = timeout;
                }

                // The store succeeds only when GetStoreConfigurationValue yields exactly 1; any
                // other value fails with "Save command failed".
                return await Link
                    .WriteAsync(new Commands.StoreConfiguration.StoreConfigurationCommand(), cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), storeConfigurationTimeout, "Save command timeout", cancellationToken)
                        .ToResult("Save command failed"))
                    .OnSuccess(response => GetStoreConfigurationValue(response))
                    .Ensure(value => value == 1, "Save command failed")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Unlike the other exchanges, this read is not wrapped in ExecuteWithTimeout, so it is
        /// bounded only by cancellationToken; the port argument is not used.
        /// </summary>
        public async Task<Result<SimOperationInfo>> SimPinOperation(string port, SimPinOperationCode operationCode, string currentPin, string newPin, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = new SimPinOperationCommand(operationCode, currentPin, newPin);
                
                return await Link.WriteAsync(command, cancellationToken)
                            .OnSuccess(() => Link.ReadAsync(cancellationToken)
                            .ToResult("Failed to get response"))
                            .OnSuccess(response => GetSimOperationInfo(response))
                            .ToResult("Failed to get response")
                            .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Both keyword strings go into one command, and the reply is read up to Enter and parsed
        /// by GetKeywordInfo.
        /// </summary>
        public async Task<Result<KeywordInfo>> SetKeyword(string keyword, string keywordRepeat, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = new SetKeywordCommand(keyword, keywordRepeat);

                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { (byte)KeyCode.Enter }), Timeout, "Timeout", cancellationToken).ToResult("Failed to set keyword"))
                    .OnSuccess((response) => GetKeywordInfo(response))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Works like SetKeyword with a single keyword; read and parse failures become "Failed
        /// enter keyword" and "Failed to get response".
        /// </summary>
        public async Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var command = new EnterKeywordCommand(keyword);

                return await Link.WriteAsync(command, cancellationToken)
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new[] { (byte)KeyCode.Enter }), Timeout, "Timeout", cancellationToken)
                    .ToResult("Failed enter keyword"))
                    .OnSuccess((response) => GetKeywordInfo(response))
                    .ToResult("Failed to get response")
                    .ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// With disableLog the method opens the link itself, mutes logging, queries and then
        /// closes; without it, it only queries the link as it stands, which must already be open.
        /// </summary>
        public async Task<Result<KeywordInfo>> GetKeywordStatus(string target, bool disableLog, CancellationToken cancellationToken)
        {
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
                if (disableLog)
                {
                    var openAndDisableLog = await Link.OpenAsync(target, cancellationToken)
                    .OnSuccess(() => Link.WriteAsync(DisableLogCommand.Default, cancellationToken))
                    .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token), Timeout, "Log disable timeout", cancellationToken)
                    .ToResult("Not connected"))
                    .ConfigureAwait(false);

                    // If opening or muting fails, the link is closed and the specific error is
                    // replaced by "Failed to disable log".
                    if (openAndDisableLog.IsFailure)
                    {
                        Link.Close();
                        return Result.Fail<KeywordInfo>("Failed to disable log");
                    }
                }

                // Runs whether or not disableLog is set; its result is returned even if
                // re-enabling the log fails.
                var keywordInfo = await GetKeywordStatusInternal(cancellationToken).ConfigureAwait(false);

                // Re-enabling the log and closing happen only on the path that opened the link,
                // and OnBoth closes it even when the enable write fails.
                if (disableLog)
                {
                    await Link.WriteAsync(EnableLogCommand.Default, cancellationToken)
                    .OnBoth(_ => Link.Close())
                    .ConfigureAwait(false);
                }

                return keywordInfo;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Shared by both GetKeywordStatus overloads, which hold _semaphore around it; a read
        /// timeout gives "Failed to get keyword status" and a parse failure "Failed to get
        /// response".
        /// </summary>
        private Task<Result<KeywordInfo>> GetKeywordStatusInternal(CancellationToken cancellationToken)
        {
            return Link.WriteAsync(GetKeywordStatusCommand.Default, cancellationToken)
                .OnSuccess(() => ResultTimeoutExtension.ExecuteWithTimeout(token => Link.ReadAsync(token, new []{(byte)KeyCode.Enter}), Timeout, "Timeout", cancellationToken)
                    .ToResult("Failed to get keyword status"))
                .OnSuccess((response) => GetKeywordInfo(response))
                .ToResult("Failed to get response");
        }
    }
}
