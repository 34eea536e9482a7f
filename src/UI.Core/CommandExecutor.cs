/*
 * Bridges the UI's device commands to either a serial or a Bluetooth connection manager, picked
 * from the shared CurrentDevice's connection type, and returns outcomes as Result values rather
 * than exceptions. Most public methods first call ConnectionManager(true), which refuses to run
 * unless the device is initialized and the requested type matches, then forward to the manager
 * with a token linked to a shared cancellation source that disconnecting cancels. Connect and
 * disconnect keep the device's Initialized and Connected flags current, and later checks read
 * them. Dump capture, file downloads and deletions set an _isBusy flag that WaitWhileBusy polls
 * before the next such call starts. Firmware update locks and closes the link, flashes through a
 * separately created port, and reopens the link in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Configuration.Generator.Shared.XmlModels;
using Configurator.Shared.Functional;
using FMB.Portation;
using NLog;
using SerialPortWrapper;
using Jalterex.Firmware;
using Jalterex.Firmware.BlueNrg;
using Jalterex.FirmwareUpdater;
using Jalterex.FirmwareUpdater.Events;
using Jalterex.Wpf.Localization;
using UI.Core.Communication;
using UI.Core.Communication.ConnectionManagers;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.CertificateUpload;
using UI.Core.Communication.Events.FileDownload;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Interfaces;
using UI.Core.Communication.Models;
using UI.Core.Communication.Models.FileManagement;
using UI.Core.Communication.Responses.AdvancedResponses;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Conventions;
using UI.Core.Device;
using UI.Core.DeviceDataExport;
using UI.Core.EventMessenger;
using UI.Core.Factory;
using UI.Core.Helpers.Enums;
using UI.Core.Helpers.Types;
using UI.Core.Helpers.Writers;
using WPF.Base;

namespace UI.Core
{
    /// <summary>
    /// Holds one serial and one Bluetooth manager for its whole lifetime and switches between them
    /// on each call, so every operation follows whatever connection type the current device has at
    /// that moment.
    /// </summary>
    public sealed class CommandExecutor : ViewModel, ICommunication, IDeviceInfo, ISecurity, IInternalStatus, IBluetoothDiscoverable, ICapture, IToggle
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared device state: read for port, connection type, protocol settings, features and
        /// IMEI, and written on connect, disconnect and keyword changes so other code sees the
        /// outcome.
        /// </summary>
        private readonly CurrentDevice _currentDevice;
        /// <summary>
        /// Created once and reused; ConnectionManager pushes the device's protocol version and
        /// status features into it before each hand-out.
        /// </summary>
        private readonly IConnectionManager _serialPortManager = Communication.ConnectionManagers.ConnectionManager.CreateSerial();
        private readonly IConnectionManager _blueToothManager = Communication.ConnectionManagers.ConnectionManager.CreateBlueTooth();
        /// <summary>
        /// Root source that most operation tokens are linked to; OnDisconnectInternal cancels it,
        /// and LinkCancellationToken replaces it lazily once cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Plain flag, not a lock: set by dump capture, file downloads and deletions for their
        /// duration and polled by WaitWhileBusy.
        /// </summary>
        private bool _isBusy;

        public CommandExecutor(CurrentDevice currentDevice)
        {
            _currentDevice = currentDevice;
            // Exposes disconnect as a bindable command that runs OnDisconnectAsyncCommand.
            DisconnectAsyncCommand = new AsyncCommand(OnDisconnectAsyncCommand);
        }

        public event ReadRecordsEventHandler? ReadRecords;

        public AsyncCommand DisconnectAsyncCommand { get; }

        /// <summary>
        /// Builds a fresh linked source per call, so an operation stops when either the caller's
        /// token or the shared root is cancelled; callers here keep only its Token.
        /// </summary>
        private CancellationTokenSource LinkCancellationToken(CancellationToken cancellationToken)
        {
            // Recreating a cancelled root matters: after a disconnect the next operation would
            // otherwise get a token that is cancelled from the start.
            if (_cancellationTokenSource is null || _cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }

            return CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, cancellationToken);
        }

        /// <summary>
        /// Picks and prepares the manager for a call. With initialized true the device must be
        /// initialized and its type must equal the requested one; with false there are no checks,
        /// which lets connect and probing run before initialization. Example: device on Serial, no
        /// type passed, initialized true and Initialized set gives the serial manager; Initialized
        /// unset gives "Device not connected".
        /// </summary>
        private Result<IConnectionManager> ConnectionManager(bool initialized, ConnectionType? connectionType = null)
        {
            var device = _currentDevice;
            // A null argument falls back to the device's own connection type, read from the device
            // captured above.
            ConnectionType Type(ConnectionType? type) => type ?? device.ConnectionType;

            // Refreshes the protocol version and status features on the chosen manager each time,
            // so the long-lived manager matches the device currently selected.
            IConnectionManager? Get(ConnectionType type)
            {
                switch (type)
                {
                    case ConnectionType.Serial:
                        _serialPortManager.UpdateProtocolVersion(device.ProtocolVersion);
                        _serialPortManager.UpdateStatusProtocolFeatures(device.StatusProtocolFeatures);
                        return _serialPortManager;

                    case ConnectionType.BlueTooth:
                        _blueToothManager.UpdateProtocolVersion(device.ProtocolVersion);
                        _blueToothManager.UpdateStatusProtocolFeatures(device.StatusProtocolFeatures);
                        return _blueToothManager;

                    // Any type other than the two handled maps to null and ends as "Invalid
                    // connection".
                    default: return null;
                }
            }

            var type = Type(connectionType);

            if (initialized)
            {
                if (!device.Initialized)
                {
                    return Result.Fail<IConnectionManager>("Device not connected");
                }

                // When no type is passed, type already equals device.ConnectionType, so this check
                // can only fail for an explicit, different type.
                if (device.ConnectionType != type)
                {
                    return Result.Fail<IConnectionManager>("Invalid connection");
                }
            }

            var connectionManager = Get(type);
            if (connectionManager is null)
            {
                return Result.Fail<IConnectionManager>("Invalid connection");
            }

            return Result.Ok(connectionManager);
        }

        /// <summary>
        /// Waits for a running busy operation first; with CancellationToken.None the wait cannot
        /// fail, so its result is ignored and only the query itself honours the caller's token.
        /// </summary>
        public async Task<Result<List<ResponseValue>>> OnGetInternalStatus(CancellationToken cancellationToken)
        {
            await WaitWhileBusy("Error", CancellationToken.None).ConfigureAwait(false);

            // LinkCancellationToken runs inside the lambda, so a linked source is made only when a
            // manager was found.
            return await ConnectionManager(true).OnSuccess(x => x.GetInternalDeviceStatus(LinkCancellationToken(cancellationToken).Token)).ConfigureAwait(false);
        }

        public async Task<Result<List<ResponseValue>>> OnGetExtendedStatusGroup(
            ExtendedStatusDataGroups extendedStatusDataGroup,
            CancellationToken cancellationToken)
        {
            await WaitWhileBusy("Error", CancellationToken.None).ConfigureAwait(false);

            // Same pattern as the internal status query, with the requested data group forwarded
            // to the manager.
            return await ConnectionManager(true).OnSuccess(x => x.GetExtendedDeviceStatus(extendedStatusDataGroup, LinkCancellationToken(cancellationToken).Token)).ConfigureAwait(false);
        }

        public Task<Result<List<ResponseValue>>> OnGetIoStatus(CancellationToken cancellationToken)
        {
            // Unlike the methods above, the token is linked before the manager lookup, so a root
            // source is created even when the lookup fails.
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.GetIoDeviceStatus(linkCancellationToken));
        }

        public Task<Result<List<ResponseValue>>> OnGetObdStatus(CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.GetObdDeviceStatus(linkCancellationToken));
        }

        public Task<Result<List<ResponseValue>>> OnGetLvcanStatus(CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.GetLvcanDeviceStatus(linkCancellationToken));
        }

        public Task<Result<List<ushort>>> OnGetLvCanProgramNumbers(CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.GetLvCanProgramNumbers(linkCancellationToken));
        }

        public Task<Result<List<CertificateInDeviceInfo>>> ListExistingCertificateFiles(
            CancellationToken cancellationToken)
        {
            // Passes the caller's token as is, so cancelling the shared root on disconnect does
            // not reach this call.
            return ConnectionManager(true).OnSuccess(x => x.ListExistingCertificateFiles(cancellationToken));
        }

        public Task<Result> OnFormatMicroSd(CancellationToken cancellationToken)
        {
            // Device features go along with the request, and the caller's token is used unlinked.
            return ConnectionManager(true).OnSuccess(x => x.FormatMicroSd(_currentDevice.DeviceFeatures, cancellationToken));
        }

        public Task<Result<DeviceInfo>> OnGetDeviceInfoFromPort(
            string port,
            ConnectionType connectionType,
            CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            // Uses initialized false with an explicit type, so it can query a port before any
            // device is initialized or while the device is set to another type.
            return ConnectionManager(false, connectionType).OnSuccess(x => x.GetDeviceInfoFromPort(port, linkCancellationToken));
        }

        public Task<Result> OnEscapeTranspMode(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.ExitBlueNrgTranspMode(cancellationToken));
        }

        /// <summary>
        /// Connects to the device's stored port; unless ignoreInitialization is true the device
        /// must already be marked initialized. An existing connection is torn down first so the
        /// managers start from a closed link.
        /// </summary>
        public async Task<Result> OnConnectAsyncCommand(CancellationToken cancellationToken, bool ignoreInitialization = false)
        {
            if (!_currentDevice.Initialized && !ignoreInitialization)
            {
                return Result.Fail("Device not connected");
            }

            if (_currentDevice.Connected)
            {
                // Disconnect cancels the shared root and clears both flags; its result is not
                // checked, and the LinkCancellationToken call below then makes a new root.
                await OnDisconnectInternal(cancellationToken).ConfigureAwait(false);
            }

            // initialized false is needed here because the disconnect just above may have cleared
            // Initialized.
            return await ConnectionManager(false, _currentDevice.ConnectionType)
                .OnSuccess(connectionManager => connectionManager.Connect(_currentDevice.Port, LinkCancellationToken(cancellationToken).Token))
                .OnSuccess(() =>
                {
                    // Both flags are set only after the manager reports a successful connect.
                    _currentDevice.Initialized = true;
                    _currentDevice.Connected = true;
                }).OnFailure(() => _currentDevice.Initialized = false).ConfigureAwait(false);
        }

        public Task<Result> OnDisconnectAsyncCommand(CancellationToken cancellationToken)
        {
            // Disconnecting is refused when the device was never marked initialized; the internal
            // variant below skips this check.
            if (!_currentDevice.Initialized)
            {
                return Task.FromResult(Result.Fail("Device not connected"));
            }

            return OnDisconnectInternal(cancellationToken);
        }

        private Task<Result> OnDisconnectInternal(CancellationToken cancellationToken)
        {
            // Cancelling the root first stops operations whose tokens were linked to it before the
            // link is torn down.
            _cancellationTokenSource?.Cancel();
            // Disconnect gets the caller's token unlinked, and the flags below change only when
            // the disconnect succeeds.
            return ConnectionManager(false).OnSuccess(x => x.Disconnect(_currentDevice.Port, cancellationToken)).OnSuccess(() =>
            {
                _currentDevice.Connected = false;
                _currentDevice.Initialized = false;
                // Clears the hardware option values read from this device so they are not kept
                // after disconnect.
                _currentDevice.HardwareInfo.HardwareOptionValues.Clear();
            });
        }

        public Task<Result<List<ResponseValue>>> OnReadConfigurationAsyncCommand(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.ReadConfiguration(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result> OnStoreConfigurationAsyncCommand(Dictionary<int, object> trackItems, CancellationToken cancellationToken)
        {
            return ConnectionManager(true)
                .OnSuccess(x => x.StoreConfiguration(trackItems, _currentDevice.DeviceFeatures, LinkCancellationToken(cancellationToken).Token));
        }

        /// <summary>
        /// Writes the current parameter values to a semicolon separated file without touching the
        /// device; everything runs synchronously and the result comes back as a completed task.
        /// </summary>
        public Task<Result> OnStoreConfigurationToFileAsyncCommand(
            Result<Configuration.Generator.Shared.XmlModels.Configuration> configurationResult,
            string filePath,
            CancellationToken cancellationToken)
        {
            if (configurationResult.IsFailure)
            {
                return Task.FromResult(Result.Fail(configurationResult.Error));
            }

            var configuration = configurationResult.Value;
            // A configuration with no FmType is refused before any file is written.
            if (string.IsNullOrEmpty(configuration.FmType))
            {
                return Task.FromResult(Result.Fail("Can't save configuration"));
            }

            // Takes values from PropertyVault's current state, not from the configuration object;
            // the configuration supplies only the header fields below.
            var trackItems = PropertyVault.Default.GetCurrentValues();
            var dataItem = new ConfigurationPortation
            {
                Version = configuration.Version,
                HwVersion = configuration.HwVersion,
                Title = configuration.Title,
                FmType = configuration.FmType,
                SpecId = configuration.SpecId
            };

            // Ordered by parameter id so the file layout is stable, e.g. ids 300 and 10 are
            // written as 10 then 300.
            foreach (var trackItem in trackItems.Value.OrderBy(x => x.Key))
            {
                var configItem = new ConfigurationPortationItem
                {
                    Id = trackItem.Key,
                    Value = TypeConverterToString.ConvertValue(trackItem.Value)
                };

                dataItem.ConfigurationPortationItems.Add(configItem);
            }

            // Keyword handling applies only when the configuration defines a keyword parameter.
            if (configuration.Keyword != null)
            {
                var keywordItem = dataItem.ConfigurationPortationItems.FirstOrDefault(x => x.Id == configuration.Keyword.ParameterId);
                // With an initialized device that supports keywords, the device's cached keyword
                // replaces the stored value or is appended when the parameter was missing.
                if (_currentDevice.Initialized && _currentDevice.KeywordSupported)
                {
                    if (keywordItem != null)
                    {
                        keywordItem.Value = _currentDevice.Keyword;
                    }
                    else
                    {
                        keywordItem = new ConfigurationPortationItem
                        {
                            Id = configuration.Keyword.ParameterId,
                            Value = _currentDevice.Keyword
                        };

                        dataItem.ConfigurationPortationItems.Add(keywordItem);
                    }
                }

                // An empty or null keyword value is dropped; e.g. after RemoveKeyword sets the
                // cached keyword to null, an export from the initialized device writes no keyword
                // line.
                if (keywordItem != null && string.IsNullOrEmpty(keywordItem.Value))
                {
                    dataItem.ConfigurationPortationItems.Remove(keywordItem);
                }
            }

            return Task.FromResult(FileStore.Instance.SemiColonSeparated(dataItem, filePath, true));
        }

        public Task<Result> OnResetToDefaultAsyncCommand(CancellationToken token)
        {
            return ConnectionManager(true).OnSuccess(x => x.ResetToDefault(LinkCancellationToken(token).Token));
        }

        /// <summary>
        /// Runs the whole firmware flash for the current device and maps each failure to a
        /// FirmwareUpdateResult instead of throwing for the handled cases.
        /// </summary>
        public async Task<FirmwareUpdateResult> UpdateFirmware(FirmwareConfiguration configuration, CancellationToken cancellationToken)
        {
            var connectionManagerResult = ConnectionManager(true);
            if (connectionManagerResult.IsFailure)
            {
                return FirmwareUpdateResult.UpdateFailed();
            }

            var connectionManager = connectionManagerResult.Value;
            // Devices with UART boot mode are asked for its status first; statuses other than the
            // four listed fall through and the update continues.
            if (_currentDevice.DeviceFeatures.UartBootModeSupported())
            {
                var uartVerificationResult = await connectionManager.GetUartBootModeStatus(cancellationToken);
                if (uartVerificationResult.IsFailure)
                {
                    return FirmwareUpdateResult.UpdateFailed();
                }

                switch (uartVerificationResult.Value)
                {
                    case UartBootModeStatusType.FotaRunning: return FirmwareUpdateResult.FotaRunning();
                    case UartBootModeStatusType.NoSdCard: return FirmwareUpdateResult.NoSdCard();
                    case UartBootModeStatusType.AnotherPortRunning: return FirmwareUpdateResult.AnotherPortRunning();
                    case UartBootModeStatusType.NoFreeSpace: return FirmwareUpdateResult.NoFreeSpace();
                }
            }

            // The guard holds the link for the whole update; its address is read now because it is
            // needed for progress messages and for reopening in finally.
            var linkGuard = await connectionManager.LockAsync(cancellationToken);
            var address = linkGuard.Link.Address;

            try
            {
                // The link is closed before the updater builds its own port on the same address
                // below.
                if (linkGuard.Link.Connected)
                {
                    linkGuard.Link.Close();
                }

                // Announces the start with zero progress before any file or device check, so
                // listeners see Initializing even when a later check fails.
                Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.Initializing, 0, null));

                var filePath = configuration.FilePath;

                FrameContainer container;
                try
                {
                    // Any exception while loading, validating or extracting the image becomes
                    // InvalidFw.
                    container = ContainerLoader.FromFile(filePath);
                    if (configuration.BlueNrg)
                    {
                        // When the BlueNrg flag is set, the image is checked and narrowed to the
                        // extracted container; otherwise minification, if enabled, picks the 64 or
                        // 32 bit implementation by process bitness.
                        var blueNrgValidator = new BlueNrgValidator(container.Image.Array);
                        if (!blueNrgValidator.ValidateFile())
                        {
                            Log.Error("Invalid file");
                            return FirmwareUpdateResult.InvalidFw();
                        }

                        container = blueNrgValidator.ExtractBlueNrgContainer(container);
                    }
                    else if (configuration.SupportXimMinification)
                    {
                        container = Environment.Is64BitProcess ? XimMinificator64.ExtractMinifiedContainer(container) : XimMinificator32.ExtractMinifiedContainer(container);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unable to load firmware image.");
                    return FirmwareUpdateResult.InvalidFw();
                }

                IPort port = PortFactory.Default.Create(address, DeviceType.Fmb);

                Jalterex.FirmwareUpdater.Device deviceInfo;
                try
                {
                    // Only DeviceNotConnectedException is mapped to UpdateFailed; any other
                    // exception leaves the method after the finally block runs.
                    deviceInfo = await DeviceInfoAsyncOperator.DeviceInfoAsync(port, -1, cancellationToken).ConfigureAwait(false);
                }
                catch (DeviceNotConnectedException)
                {
                    return FirmwareUpdateResult.UpdateFailed();
                }

                // Stops before flashing when the connected device's IMEI differs from the one in
                // the configuration.
                if (deviceInfo.IMEI != configuration.IMEI)
                {
                    return FirmwareUpdateResult.InvalidImei();
                }

                try
                {
                    if (configuration.BlueNrg)
                    {
                        // For BlueNrg images the only version check is the user confirmation
                        // below, which throws ValidateVersionException when declined.
                        await CheckIfSameBlueNrgVersion(container.Version.ToString());
                    }
                    else
                    {
                        await ValidateVersionOperator.ValidateVersionAsync(
                            port,
                            deviceInfo,
                            container,
                            -1,
                            cancellationToken).ConfigureAwait(false);
                    }
                }
                catch (ValidateVersionException ex)
                {
                    // Each validation error maps to its own result; NotAccepted and any unlisted
                    // value both give NotAcceptedUnknown.
                    switch (ex.Error)
                    {
                        case ValidateVersionError.Cancelled:
                            return FirmwareUpdateResult.Cancelled();

                        case ValidateVersionError.InvalidImei:
                            return FirmwareUpdateResult.InvalidImei();

                        case ValidateVersionError.FwNotMatch:
                            return FirmwareUpdateResult.FwNotMatch();

                        case ValidateVersionError.FwUpdateNotAllowed:
                            return FirmwareUpdateResult.FwUpdateNotAllowed();

                        case ValidateVersionError.FwUpdateMustBeExtended:
                            return FirmwareUpdateResult.FwUpdateMustBeExtended();

                        case ValidateVersionError.NotAcceptedVersion:
                            return FirmwareUpdateResult.NotAcceptedVersion();

                        case ValidateVersionError.NotAcceptedDeviceId:
                            return FirmwareUpdateResult.NotAcceptedDeviceId();

                        case ValidateVersionError.NotAcceptedSpecId:
                            return FirmwareUpdateResult.NotAcceptedSpecId();

                        case ValidateVersionError.NotAccepted:
                            return FirmwareUpdateResult.NotAcceptedUnknown();

                        default:
                            return FirmwareUpdateResult.NotAcceptedUnknown();
                    }
                }

                var flashOperationEvents = new FlashOperationEvents();
                // Converts updater notifications into messenger events; each case also checks the
                // event-args type, so a state reported with another args type sends nothing.
                flashOperationEvents.Notification += (o, e) =>
                {
                    switch (e.State)
                    {
                        case FlashOperationState.UartModeStarted when e is FlashOperationCompletedEventArgs:
                            Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.UartMode, 0, null));
                            break;

                        case FlashOperationState.FlashingStarted when e is FlashOperationStartEventArgs:
                            Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.TransmittionStart, 0, null));
                            break;

                        case FlashOperationState.UartModeTransmit when e is FlashOperationProgressEventArgs f:
                            // Progress percent uses integer division after multiplying, e.g. Index
                            // 25 of Count 200 gives 100 * 25 / 200 = 12.
                            Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.Transmiting, 100 * f.Index / f.Count, null));
                            break;

                        case FlashOperationState.FlashingCompleted when e is FlashOperationCompletedEventArgs:
                            Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.TransmittionEnd, 0, null));
                            break;

                        case FlashOperationState.UartModeFinished:
                            // Battery-only devices get no Rebooting or Reconnected events at the
                            // end of UART mode.
                            if (_currentDevice.WorksFromBatteryOnly)
                            {
                                break;
                            }

                            // The start args of UartModeFinished report Rebooting and the
                            // completed args report Reconnected.
                            if (e is FlashOperationStartEventArgs)
                            {
                                Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.Rebooting, 0, null));
                                break;
                            }

                            if (e is FlashOperationCompletedEventArgs)
                            {
                                Messenger.Instance.Send(new FirmwareUpdatedEventArgs(address, FirmwareUpdateState.Reconnected, 0, null));
                                break;
                            }

                            break;
                    }
                };

                try
                {
                    await FlashAsyncOperator.FlashAsync(
                        port,
                        filePath,
                        container,
                        flashOperationEvents,
                        -1,
                        cancellationToken,
                        configuration.BlueNrg ? FlashType.Stm : FlashType.Default).ConfigureAwait(false);

                    return FirmwareUpdateResult.Ok();
                }
                catch (FlashOperationFailedException)
                {
                    // Only FlashOperationFailedException is mapped; other exceptions propagate
                    // after finally.
                    return FirmwareUpdateResult.UpdateFailed();
                }
            }
            finally
            {
                // Reopens the link at the saved address on every exit path, with
                // CancellationToken.None so it still runs when the update itself was cancelled; a
                // failure is only logged.
                try
                {
                    await linkGuard.Link.OpenAsync(address, CancellationToken.None);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Reconnect after flashing failed.");
                }

                // The guard is disposed only after the reopen attempt, so the link stays held
                // until then.
                linkGuard.Dispose();
            }
        }

        /// <summary>
        /// Asks the user to confirm only when the device's current BlueNrg version string equals
        /// the new one; otherwise it returns at once. The dialog is sent through the messenger, and
        /// its Yes and No callbacks complete the task source awaited here.
        /// </summary>
        private async Task CheckIfSameBlueNrgVersion(string versionToUpdate)
        {
            if (_currentDevice.BlueFirmwareVersion == versionToUpdate)
            {
                var confirmUpdateTaskCompletionSource = new TaskCompletionSource<Result?>();
                var message = LanguageDictionary.Current.Translate("messages.blue_nrg_confirm_update",
                    null,
                    "You selected the save firmware version. Do you really want to update firmware?");
                var caption = LanguageDictionary.Current.Translate("headers.blue_nrg_confirm_update",
                    null,
                    "Firmware update");

                Messenger.Instance.Send(CallbackNotificationEventArgs.YesNo(
                    message,
                    caption,
                    null,
                    _ => confirmUpdateTaskCompletionSource.SetResult(Result.Ok()),
                    () => confirmUpdateTaskCompletionSource.SetResult(Result.Fail("Failed"))));

                // A No answer completes the source with a failure, which becomes
                // FwUpdateNotAllowed in UpdateFirmware's catch.
                if ((await confirmUpdateTaskCompletionSource.Task).IsFailure)
                {
                    throw new ValidateVersionException(ValidateVersionError.FwUpdateNotAllowed);
                }
            }
        }

        /// <summary>
        /// Reads records into the given file, relaying transmission progress as ReadRecords events
        /// for as long as the call runs.
        /// </summary>
        public async Task<Result> OnReadRecordsAsyncCommand(FileInfo fileInfo, CancellationToken cancellationToken, bool canDeleteRecords)
        {
            var connectionManagerResult = ConnectionManager(true);
            if (connectionManagerResult.IsFailure)
            {
                return connectionManagerResult;
            }

            var connectionManager = connectionManagerResult.Value;
            try
            {
                // The subscription is keyed by this type and removed in finally, so events are
                // relayed only during the read, including when it throws.
                Messenger.Instance.Subscribe<TransmissionEventArgs>(GetType(), OnTransmissionStateChanged);

                // Uses the device's IMEI and passes the flag that allows records to be deleted
                // after reading.
                return await connectionManager.ReadRecords(_currentDevice.Imei, fileInfo, LinkCancellationToken(cancellationToken).Token, canDeleteRecords)
                    .ConfigureAwait(false);
            }
            finally
            {
                Messenger.Instance.UnSubscribe<TransmissionEventArgs>(GetType());
            }
        }

        public Task<Result> OnRebootAsyncCommand(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.Reboot(cancellationToken));
        }

        /// <summary>
        /// Maps transmission states to read-record states; the count states forward args.Progress
        /// as the number, and any other state is ignored.
        /// </summary>
        private void OnTransmissionStateChanged(TransmissionEventArgs args)
        {
            switch (args.State)
            {
                case TransmissionState.Initializing:
                    ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.Initializing));
                    break;

                case TransmissionState.TotalRecordsCount:
                    ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.TotalRecordsCount, args.Progress));
                    break;

                case TransmissionState.CorruptedRecordsCount:
                    ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.CorruptedRecordsCount, args.Progress));
                    break;

                case TransmissionState.ValidRecordsCount:
                    ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.ValidRecordsCount, args.Progress));
                    break;

                case TransmissionState.TransmittionEnd:
                    ReadRecords?.Invoke(this, new ReadRecordsEventArgs(ReadRecordsState.TransmittionEnd));
                    break;

                default: return;
            }
        }

        public Task<Result<DeviceInfo>> OnGetDeviceInfo(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetDeviceInfo(LinkCancellationToken(cancellationToken).Token));
        }

        /// <inheritdoc />
        public Task<Result<SimOperationInfo>> OnSimPinOperationAsyncCommand(
            SimPinOperationCode operationCode,
            string currentPin,
            string newPin,
            CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            // The SIM PIN request goes to the device's stored port along with the operation code
            // and both PINs.
            return ConnectionManager(true)
                .OnSuccess(x => x.SimPinOperation(_currentDevice.Port, operationCode, currentPin, newPin, linkCancellationToken));
        }

        /// <inheritdoc />
        public Task<Result> OnResetSentData(CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.ResetSentData(linkCancellationToken));
        }

        /// <inheritdoc />
        public Task<Result> OnResetReceivedData(CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.ResetReceivedData(linkCancellationToken));
        }

        /// <inheritdoc />
        public Task<Result> OnResetReceivedSms(CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.ResetReceivedSms(linkCancellationToken));
        }

        /// <inheritdoc />
        public Task<Result> OnResetSentSms(CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true).OnSuccess(x => x.ResetSentSms(linkCancellationToken));
        }

        public Task<Result<KeywordInfo>> SetKeyword(string setKeywordText, string setKeywordTextRepeat, CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            // On success the new keyword is cached on the device so a later configuration export
            // can write it.
            return ConnectionManager(true).OnSuccess(x => x.SetKeyword(setKeywordText, setKeywordTextRepeat, linkCancellationToken))
                .OnSuccess(_ => { _currentDevice.Keyword = setKeywordText; });
        }

        public Task<Result<KeywordInfo>> EnterKeyword(string keyword, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.EnterKeyword(keyword, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<KeywordInfo>> GetKeywordStatus(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetKeywordStatus(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<KeywordInfo>> GetKeywordStatus(string port, bool disableLog, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetKeywordStatus(port, disableLog, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<KeywordInfo>> RemoveKeyword(CancellationToken cancellationToken)
        {
            // Clearing the cached keyword to null makes the export drop the keyword item, since
            // its value is then empty.
            return ConnectionManager(true).OnSuccess(x => x.RemoveKeyword(LinkCancellationToken(cancellationToken).Token))
                .OnSuccess(_ => { _currentDevice.Keyword = null; });
        }

        public Task<Result<KeywordInfo>> ChangeKeyword(string changeOldKeyword, string changeNewKeyword, CancellationToken cancellationToken)
        {
            // Caches the new keyword only after the device accepts the change.
            return ConnectionManager(true).OnSuccess(x => x.ChangeKeyword(changeOldKeyword, changeNewKeyword, LinkCancellationToken(cancellationToken).Token))
                .OnSuccess(_ => { _currentDevice.Keyword = changeNewKeyword; });
        }

        public Task<Result<string>> OnGetUnlockCode(string port, CancellationToken cancellationToken)
        {
            var linkCancellationToken = LinkCancellationToken(cancellationToken).Token;
            return ConnectionManager(true)
                .OnSuccess(x => x.GetUnlockCode(port, linkCancellationToken));
        }

        public Task<Result<KeywordInfo>> UnlockDevice(string code, CancellationToken token)
        {
            return ConnectionManager(true).OnSuccess(x => x.UnlockDevice(code, LinkCancellationToken(token).Token));
        }

        public Task<Result<byte[]>> GetSenorsIds(SensorType sensorType, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetSenorsIds(sensorType, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result> OnCheckTsmConnection(CancellationToken cancellationToken)
        {
            // Uses the caller's token unlinked, like the reboot, certificate list and transparent
            // mode calls.
            return ConnectionManager(true).OnSuccess(x => x.CheckTsmConnection(cancellationToken));
        }

        public Task<Result<AdvancedResponse>> GetSingleParameterData(
            DeviceStatusParameterId parameterId,
            CancellationToken cancellationToken)
        {
            return ConnectionManager(true)
                .OnSuccess(x => x.GetSingleParameterData(parameterId, cancellationToken));
        }

        public Task<Result<BluetoothControlInfo>> EnableDiscoverable(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.EnableDiscoverable(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> StartScan(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.StartScan(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> StopScan(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.StopScan(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> GetScanState(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetScanState(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> GetDiscoveredList(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetDiscoveredList(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> GetPairedList(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetPairedList(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> StartPairing(string address, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.StartPairing(address, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> GetPairingStatus(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetPairingStatus(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> EnterPin(string pin, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.EnterPin(pin, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> ClearAllPairedList(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.ClearAllPairedList(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<BluetoothControlInfo>> ClearPairedByAddress(string address, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.ClearPairedByAddress(address, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<List<ResponseValue>>> DiscoverBleDevices(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.DiscoverBleDevices(LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<List<ResponseValue>>> GetBleServices(byte[] address, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetBleServices(address, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result<StringBuilder>> CaptureLog(TimeSpan logCaptureTimeout, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.CaptureLog(logCaptureTimeout, LinkCancellationToken(cancellationToken).Token));
        }

        /// <summary>
        /// Downloads every dump file the device lists into directoryPath. A file that fails to
        /// download or has an unsafe name is skipped, an invalid download aborts the whole capture,
        /// and success needs at least one saved file.
        /// </summary>
        public async Task<Result> CaptureDump(string directoryPath, CancellationToken cancellationToken)
        {
            // Uses the caller's token, so cancelling while another busy operation runs returns
            // "Capture dump cancelled".
            var result = await WaitWhileBusy("Capture dump cancelled", cancellationToken);
            if (result.IsFailure)
            {
                return result;
            }

            // Marked busy only after the wait; finally clears it on every exit path.
            _isBusy = true;
            try
            {
                var filesDumpStructureResult = await ConnectionManager(true)
                    .OnSuccess(x => x.GetDumpFilesStructure(LinkCancellationToken(cancellationToken).Token))
                    .ConfigureAwait(false);

                if (filesDumpStructureResult.IsFailure)
                {
                    return filesDumpStructureResult;
                }

                var totalDownloaded = 0;
                var fileNames = filesDumpStructureResult.Value.FileNames;
                // An empty listing fails with a translated message instead of returning Ok.
                if (fileNames.Count == 0)
                {
                    Log.Error("There are no dump files to download.");

                    return Result.Fail(LanguageDictionary.Current.Translate("messages.no_dump_files",
                        null,
                        "There are no dump files to download"));
                }

                for (int fileIndex = 0; fileIndex < fileNames.Count; fileIndex++)
                {
                    var fileName = fileNames[fileIndex];
                    // The device path is built by plain concatenation of RootDirectory and the
                    // name, with no separator added.
                    var path = filesDumpStructureResult.Value.RootDirectory + fileName;
                    var savePath = Path.Combine(directoryPath, fileName);
                    // A name such as ..\a.bin resolves outside the target folder and is skipped
                    // with a warning rather than failing the capture.
                    if (!IsInsideDirectory(directoryPath, savePath))
                    {
                        Log.Warn($"Skipping dump file with invalid name : {fileName}.");
                        continue;
                    }

                    // Progress is 1-based over all listed names, so skipped files still advance
                    // the count.
                    Messenger.Instance.Send(new DownloadFileEventArgs(fileIndex + 1, fileNames.Count));
                    var downloadResult = await ConnectionManager(true)
                        .OnSuccess(x => x.DownloadFileFromPath(path, LinkCancellationToken(cancellationToken).Token, false))
                        .ConfigureAwait(false);

                    if (downloadResult.IsFailure)
                    {
                        Log.Warn($"Failed to download dump file : {fileName}. Reason: {downloadResult.Error}");
                        continue;
                    }

                    var item = downloadResult.Value;
                    if (!item.IsValid)
                    {
                        Log.Error("Invalid file");

                        return Result.Fail("Invalid file");
                    }

                    // The file is saved before the acknowledgement is sent, and the
                    // acknowledgement's result is not checked.
                    FileStore.Instance.Save(savePath, item.FileBytes);

                    await ConnectionManager(true)
                        .OnSuccess(x => x.SendDownloadCompletedAck(true, LinkCancellationToken(cancellationToken).Token))
                        .ConfigureAwait(false);

                    totalDownloaded++;
                }

                // Example: three files listed, two fail to download and one is saved, so the
                // capture reports Ok.
                if (totalDownloaded > 0)
                {
                    return Result.Ok();
                }

                Log.Error("Failed to download dump");

                return Result.Fail("Failed to download dump");
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks containment by prefix; an empty
        /// directoryPath means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string directoryPath, string path)
        {
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(directoryPath) ? "." : directoryPath);
            // Adding a trailing separator keeps a sibling such as C:\dumps2\a from matching the
            // base C:\dumps.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }

            var full = Path.GetFullPath(path);
            // The case-insensitive prefix test means C:\Dumps\a counts as inside C:\dumps.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public Task<Result> StartCaptureAcc(int accCaptureTime, CancellationToken cancellationToken)
        {
            return ConnectionManager(true)
                .OnSuccess(x => x.StartCaptureAcc(accCaptureTime, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result> StopCaptureAcc(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.StopCaptureAcc(LinkCancellationToken(cancellationToken).Token));
        }

        /// <summary>
        /// Fetches accelerometer captures, then writes one line per sample to the export log with a
        /// timestamp derived from each capture's start time.
        /// </summary>
        public async Task<Result<List<AccResult>>> UploadAccData(string logDir, CancellationToken cancellationToken)
        {
            var result = await ConnectionManager(true)
                .OnSuccess(x => x.UploadAccData(_currentDevice.Imei, logDir, LinkCancellationToken(cancellationToken).Token))
                .ConfigureAwait(false);

            if (result.IsFailure)
            {
                return result;
            }

            // The log path comes from AccelerometerExport, built from the device's FmType and IMEI
            // and the given directory.
            var fileWriter = new TextFileWriter(new FileInfo(new AccelerometerExport(_currentDevice.FmType, _currentDevice.Imei, logDir).LogPath));

            foreach (var accResult in result.Value)
            {
                DateTime startDate = accResult.DateTime;
                // Samples are timestamped 40 ms apart within a second, so 25 samples fill one
                // second.
                int accMilliSecondCounter = 0;
                foreach (var accCoordinate in accResult.AccCoordinates)
                {
                    fileWriter.Write($"{startDate:yyyy-MM-dd HH:mm:ss}:{accMilliSecondCounter:0000};{accCoordinate.X};{accCoordinate.Y};{accCoordinate.Z}");
                    fileWriter.Write(Environment.NewLine);
                    accMilliSecondCounter += 40;
                    // Example: from 12:00:00 the first 25 samples read :0000 to :0960; the counter
                    // then reaches 1000, rolls to 12:00:01 and restarts at :0000.
                    if (accMilliSecondCounter >= 1000)
                    {
                        startDate = startDate.AddSeconds(1);
                        accMilliSecondCounter -= 1000;
                    }
                }
            }

            // The writer is saved once, after all captures are written.
            fileWriter.Save();

            return result;
        }

        public Task<Result> ToggleOnDout(int id, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.ToggleOnDout(id, LinkCancellationToken(cancellationToken).Token));
        }

        public Task<Result> ToggleOffDout(int id, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.ToggleOffDout(id, LinkCancellationToken(cancellationToken).Token));
        }

        /// <summary>
        /// Uploads certificate files one by one, each as a notify step followed by a data step. It
        /// stops at the first failure or cancellation, so files uploaded before that stay on the
        /// device, and it does not use the busy flag.
        /// </summary>
        public async Task<Result> UploadCertificateFilesToDevice(string[] paths, CancellationToken cancellationToken)
        {
            var currentFile = 1;
            foreach (var filePath in paths)
            {
                Result uploadingFileResult;
                Result<FileUploadInfo> notificationResult;
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return Result.Fail("Certificates uploading cancelled");
                    }

                    // Progress is 1-based over the whole array.
                    Messenger.Instance.Send(new CertificateUploadingFileEventArgs(currentFile, paths.Length));
                    Log.Info($"Notifying device that certificate file will be uploaded. File: '{filePath}'");
                    notificationResult = await ConnectionManager(true)
                        .OnSuccess(x => x.NotifyDeviceWithUploading(filePath, cancellationToken))
                        .ConfigureAwait(false);

                    if (notificationResult.IsFailure)
                    {
                        return notificationResult;
                    }

                    Log.Info($"Uploading certificate file '{filePath}'");
                    // The file is read whole, and only inside the lambda, so nothing is read when
                    // no manager is available.
                    uploadingFileResult = await ConnectionManager(true)
                        .OnSuccess(x => x.HandleFileDataSending(File.ReadAllBytes(filePath), notificationResult.Value, cancellationToken))
                        .ConfigureAwait(false);
                }

                if (uploadingFileResult.IsFailure)
                {
                    return uploadingFileResult;
                }

                Log.Info($"File '{filePath}' was successfully uploaded");
                currentFile++;
            }

            return Result.Ok();
        }

        /// <summary>
        /// Downloads each listed certificate into fileSavePath, stopping at the first failure; the
        /// error text notes that earlier files were already saved.
        /// </summary>
        public async Task<Result> DownloadCertificateFilesFromDevice(
            List<string> certificateFilesPaths,
            string fileSavePath,
            CancellationToken cancellationToken)
        {
            var result = await WaitWhileBusy("Certificate files downloading was canceled.",
                cancellationToken).ConfigureAwait(false);

            if (!result.IsSuccess)
            {
                return result;
            }

            _isBusy = true;
            try
            {
                var currentFile = 1;

                foreach (var certFilePath in certificateFilesPaths)
                {
                    Log.Info($"Downloading certificate file '{certFilePath}'");
                    Messenger.Instance.Send(new DownloadFileEventArgs(currentFile, certificateFilesPaths.Count));
                    var downloadResult = await ConnectionManager(true)
                        .OnSuccess(x => x.DownloadFileFromPath(certFilePath, cancellationToken, false))
                        .ConfigureAwait(false);

                    if (downloadResult.IsFailure)
                    {
                        return Result.Fail(
                            $"Error occured while downloading file '{Path.GetFileName(certFilePath)}': {downloadResult.Error} (all files prior to this one were saved). ");
                    }

                    var item = downloadResult.Value;
                    if (!item.IsValid)
                    {
                        return Result.Fail(string.Format(
                            "Downloaded file '{0}' is invalid. Files prior to this one were saved.",
                            Path.GetFileName(certFilePath)));
                    }

                    // Only the file name is kept, so two device paths ending in the same name
                    // write the same local file and the later one wins.
                    FileStore.Instance.Save(Path.Combine(fileSavePath, Path.GetFileName(certFilePath)), item.FileBytes);
                    await ConnectionManager(true)
                        .OnSuccess(x => x.SendDownloadCompletedAck(true, cancellationToken))
                        .ConfigureAwait(false);

                    Log.Info($"Certificate file '{certFilePath}' was successfully downloaded.");
                    currentFile++;
                }

                return Result.Ok();
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Same download, save and acknowledge sequence as the certificate loop, for one file saved
        /// to an explicit local path under the busy flag.
        /// </summary>
        public async Task<Result> DownloadFileFromDevice(string fileToSavePath, string fileInDevicePath, CancellationToken cancellationToken)
        {
            var result = await WaitWhileBusy("File downloading was canceled.",
                cancellationToken).ConfigureAwait(false);

            if (!result.IsSuccess)
            {
                return result;
            }

            _isBusy = true;
            try
            {
                var downloadResult = await ConnectionManager(true)
                    .OnSuccess(x => x.DownloadFileFromPath(fileInDevicePath, cancellationToken, false))
                    .ConfigureAwait(false);

                if (downloadResult.IsFailure)
                {
                    return Result.Fail("Error occured while downloading file '" + Path.GetFileName(fileInDevicePath) + "': " + downloadResult.Error + ". ");
                }

                var item = downloadResult.Value;
                if (!item.IsValid)
                {
                    return Result.Fail("Downloaded file " + fileInDevicePath + " is invalid.");
                }

                FileStore.Instance.Save(fileToSavePath, item.FileBytes);
                await ConnectionManager(true).OnSuccess(x => x.SendDownloadCompletedAck(true, cancellationToken)).ConfigureAwait(false);
                Log.Info("File '" + fileInDevicePath + "' was successfully downloaded.");

                return Result.Ok();
            }
            finally
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Uploads one file to a chosen device path; cancellation is checked once up front and then
        /// left to the manager calls, and the busy flag is not used.
        /// </summary>
        public async Task<Result> UploadFileToDevice(string fileToUploadPath, string fileInDevicePath, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Result.Fail("File uploading cancelled");
            }

            Log.Info("Notifying device that file will be uploaded. File: '" + fileToUploadPath + "'");
            var notificationResult = await ConnectionManager(true)
                .OnSuccess(x => x.NotifyDeviceWithUploadingFile(fileToUploadPath, fileInDevicePath, cancellationToken))
                .ConfigureAwait(false);

            if (notificationResult.IsFailure)
            {
                return notificationResult;
            }

            Log.Info("Uploading file '" + fileToUploadPath + "'");
            var uploadingFileResult = await ConnectionManager(true)
                .OnSuccess(x => x.HandleFileDataSending(File.ReadAllBytes(fileToUploadPath), notificationResult.Value, cancellationToken))
                .ConfigureAwait(false);

            if (uploadingFileResult.IsFailure)
            {
                return uploadingFileResult;
            }

            Log.Info("File '" + fileToUploadPath + "' was successfully uploaded");

            return Result.Ok();
        }

        public async Task<Result<DeviceFileInfo>> RequestFileInfo(string fileInDevicePath, CancellationToken cancellationToken)
        {
            // An already cancelled token fails at once without a manager lookup.
            if (cancellationToken.IsCancellationRequested)
            {
                return Result.Fail<DeviceFileInfo>("Requesting file info been cancelled");
            }

            return await ConnectionManager(true)
                .OnSuccess(x => x.RequestFileInfo(fileInDevicePath, cancellationToken))
                .ConfigureAwait(false);
        }

        public async Task<Result> ExecuteLockCommand(TstLock tstLock, AdvancedCommand.CommandId commandId, CancellationToken cancellationToken)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.ExecuteLockCommand(tstLock, commandId, cancellationToken));
        }

        public async Task<Result> UnlockSimCardCommand(string lockCode, CancellationToken cancellation)
        {
            return await ConnectionManager(true)
                .OnSuccess(x => x.UnlockSimCard(lockCode, cancellation))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes device files one at a time under the busy flag and stops at the first failure,
        /// leaving earlier deletions in place; an empty sequence returns Ok.
        /// </summary>
        public async Task<Result> DeleteFilesFromDevice(IEnumerable<string> paths, CancellationToken cancellationToken)
        {
            var result = await WaitWhileBusy("Deleting was canceled.",
                cancellationToken).ConfigureAwait(false);

            if (!result.IsSuccess)
            {
                return result;
            }

            _isBusy = true;
            try
            {
                foreach (var path in paths)
                {
                    Log.Info($"Deleting file '{path}'.");
                    // The delete event is sent before each request, so listeners also see the path
                    // that then fails.
                    Messenger.Instance.Send(new DeleteFileEventArgs(path));
                    var deleteResult = await ConnectionManager(true)
                        .OnSuccess(x => x.DeleteFilesFromDevice(path, cancellationToken))
                        .ConfigureAwait(false);

                    if (deleteResult.IsFailure)
                    {
                        return Result.Fail($"Failed to delete file '{path}'. {deleteResult.Error}");
                    }

                    Log.Info($"File '{path}' was successfully deleted.");
                }

                return Result.Ok();
            }
            finally
            {
                _isBusy = false;
            }
        }

        public Task<Result<AdvancedResponse>> GetIccidBindStatus(CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.GetIccidBindStatus(cancellationToken));
        }

        public Task<Result<AdvancedResponse>> BindIccid(string activationCode, CancellationToken cancellationToken)
        {
            // Besides the activation code, the manager gets a fixed 60000 argument; unbinding
            // below passes the same value.
            return ConnectionManager(true).OnSuccess(x => x.BindIccid(activationCode, 60000, cancellationToken));
        }

        public Task<Result<AdvancedResponse>> UnlockIccid(string activationCode, CancellationToken cancellationToken)
        {
            return ConnectionManager(true).OnSuccess(x => x.UnlockIccid(activationCode, 60000, cancellationToken));
        }

        /// <summary>
        /// Polls the busy flag every 100 ms. It does not set the flag, so callers set it themselves
        /// afterwards. Cancellation surfaces from Task.Delay as OperationCanceledException and
        /// becomes a failure with the given text; with CancellationToken.None the method can only
        /// return Ok.
        /// </summary>
        private async Task<Result> WaitWhileBusy(string error, CancellationToken cancellationToken)
        {
            try
            {
                while (_isBusy)
                {
                    await Task.Delay(100, cancellationToken).ConfigureAwait(false);
                }

                return Result.Ok();
            }
            catch (OperationCanceledException)
            {
                return Result.Fail(error);
            }
        }

        public async Task<Result<ICollection<ulong>>> GetLoginIds(CancellationToken cancellationToken)
        {
            var connectionManagerResult = ConnectionManager(true);
            if (connectionManagerResult.IsFailure)
            {
                // The lookup error is wrapped in a longer message instead of being returned
                // unchanged as other methods do.
                return Result.Fail<ICollection<ulong>>($"Error creating connection manager. {connectionManagerResult.Error}.");
            }

            return await connectionManagerResult.Value.GetLogInIds(cancellationToken);
        }

        public Task<Result<string>> OnExecuteDynamicCommand(CancellationToken cancellationToken, StatusTransferArgs args)
        {
            // The caller's token is passed first and unlinked, together with the status transfer
            // args.
            return ConnectionManager(true)
                .OnSuccess(x => x.ExecuteDynamicCommand(cancellationToken, args));
        }
    }
}
