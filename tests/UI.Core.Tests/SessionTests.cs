/*
 * Runs the session commands of CommandExecutor against the device on the shared fixture. These
 * cover reading device info over the port, connecting and disconnecting, reading, storing and
 * resetting configuration, reboot, keyword and SIM PIN handling, Bluetooth control, log capture
 * and escaping transparent mode. Most tests connect through DeviceFixture.ConnectAsync and
 * disconnect at the end. Since one device serves all tests in the "Device" collection, tests that
 * change its parameters, keyword, PIN or pairing put them back before they end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Conventions;
using UI.Core.Device;
using Xunit;

namespace UI.Core.Tests
{
    [Collection("Device")]
    public sealed class SessionTests
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly DeviceFixture _fixture;

        public SessionTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task DeviceInfoFromPortReadsTheTrackersInfo()
        {
            // A fresh CurrentDevice: reading info from the port needs no earlier connect.
            var executor = new CommandExecutor(new CurrentDevice());

            var info = await executor.OnGetDeviceInfoFromPort(_fixture.Port, ConnectionType.Serial, None);

            Assert.True(info.IsSuccess, info.IsFailure ? info.Error : null);
            Assert.Equal(_fixture.Device.Imei, info.Value.Imei);
            Assert.Equal(new Version(_fixture.Device.FirmwareVersion), info.Value.FirmwareVersion);
            Assert.Equal(_fixture.Device.DeviceId, info.Value.HwVersion);
            Assert.True(info.Value.KeywordSupported && info.Value.Authorized);
            Assert.Equal(("READY", "NOT_INSERTED", 3), (info.Value.Sim1Status, info.Value.Sim2Status, info.Value.ActiveSimRetryLeft));
            Assert.Equal(_fixture.Device.BlueNrgVersion, info.Value.BlueFirmwareVersion);
        }

        [Fact]
        public async Task DeviceInfoFromPortWithoutDeviceFails()
        {
            var executor = new CommandExecutor(new CurrentDevice());

            // A path in the fixture folder with nothing behind it.
            var info = await executor.OnGetDeviceInfoFromPort(Path.Combine(_fixture.Directory, "none"), ConnectionType.Serial, None);

            Assert.StartsWith("Failed to open", info.Error);
        }

        [Fact]
        public async Task ConnectReadsInfoAndDisconnectCommandEndsTheSession()
        {
            var (executor, current) = await _fixture.ConnectAsync();
            // Added before reconnecting; the count of 0 afterwards shows that connecting clears
            // the hardware options.
            current.HardwareInfo.HardwareOptionValues.Add("CAN");

            var reconnected = await executor.OnConnectAsyncCommand(None);
            var options = current.HardwareInfo.HardwareOptionValues.Count;
            var info = await executor.OnGetDeviceInfo(None);
            // Execute starts the disconnect without waiting for it, so Connected is polled for at
            // most 100 × 10 ms.
            executor.DisconnectAsyncCommand.Execute(null);
            for (var i = 0; i < 100 && current.Connected; i++)
            {
                await Task.Delay(10);
            }

            Assert.True(reconnected.IsSuccess && options == 0);
            Assert.Equal(_fixture.Device.Imei, info.Value.Imei);
            Assert.False(current.Connected || current.Initialized);
        }

        [Fact]
        public async Task ConnectOrDisconnectWithoutInitializationFails()
        {
            // Only the port is set and no device info was read first, so both calls are refused.
            var executor = new CommandExecutor(new CurrentDevice { Port = _fixture.Port });

            Assert.Equal("Device not connected", (await executor.OnConnectAsyncCommand(None)).Error);
            Assert.Equal("Device not connected", (await executor.OnDisconnectAsyncCommand(None)).Error);
        }

        [Fact]
        public async Task UnansweredKeywordStatusLeavesThePortFree()
        {
            var (executor, _) = await _fixture.ConnectAsync();

            // The device stops answering, and the token cancels the status query after 1000 ms.
            _fixture.Device.Silent = true;
            var status = await executor.GetKeywordStatus(_fixture.Port, true, new CancellationTokenSource(1000).Token);
            _fixture.Device.Silent = false;
            // A successful port read afterwards shows the failed query released the port.
            var afterStatus = await executor.OnGetDeviceInfoFromPort(_fixture.Port, ConnectionType.Serial, None);

            Assert.Equal("Failed to disable log", status.Error);
            Assert.True(afterStatus.IsSuccess, afterStatus.Error);
        }

        [Fact]
        public async Task BluetoothLinkReadsInfoAndConfiguration()
        {
            var (executor, current) = await _fixture.ConnectAsync(ConnectionType.BlueTooth);

            var info = await executor.OnGetDeviceInfo(None);
            var parameters = await executor.OnReadConfigurationAsyncCommand(None);
            // On a Bluetooth session a Serial info request is expected to fail; the type is set
            // back before disconnecting, which then succeeds.
            current.ConnectionType = ConnectionType.Serial;
            var serial = await executor.OnGetDeviceInfo(None);
            current.ConnectionType = ConnectionType.BlueTooth;
            var disconnected = await executor.OnDisconnectAsyncCommand(None);

            Assert.Equal(_fixture.Device.Imei, info.Value.Imei);
            Assert.True(serial.IsFailure);
            Assert.Equal(_fixture.Device.Parameters.Count, parameters.Value.Count);
            Assert.True(disconnected.IsSuccess && !current.Connected);
        }

        [Fact]
        public async Task ReadConfigurationReturnsTheDevicesParameters()
        {
            var (executor, _) = await _fixture.ConnectAsync();

            var parameters = await executor.OnReadConfigurationAsyncCommand(None);
            await executor.OnDisconnectAsyncCommand(None);

            // Both sides are compared as strings, since the executor returns typed values.
            Assert.Equal(_fixture.Device.Parameters.ToDictionary(p => p.Key.ToString(), p => p.Value), parameters.Value.ToDictionary(p => p.Key.ToString(), p => p.Value.ToString()));
        }

        [Fact]
        public async Task StoreConfigurationWritesBatchesSplitAt1024Characters()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            var parameters = _fixture.Device.Parameters;
            // Kept so both parameters can be restored after the write.
            var (server, port) = (parameters[2004], parameters[2005]);
            // ":cfg_setparam:2004:<995 h>;2005:7026" is 1024 characters before its '\r': one past what the device takes.
            var longName = new string('h', 995);

            // Together the two entries go past the limit, so both stored values show the executor
            // split them into separate writes.
            var stored = await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { { 2004, longName }, { 2005, 7026 } }, None);
            await executor.OnDisconnectAsyncCommand(None);
            var (storedServer, storedPort) = (parameters[2004], parameters[2005]);
            (parameters[2004], parameters[2005]) = (server, port);

            Assert.True(stored.IsSuccess, stored.Error);
            Assert.Equal((longName, "7026"), (storedServer, storedPort));
        }

        [Fact]
        public async Task StoreConfigurationFailsOnUnknownParameterAndRefusedSave()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            var port = new Dictionary<int, object> { { 2005, _fixture.Device.Parameters[2005] } };

            // An id the device does not know makes the result check fail.
            var unknown = await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { { 9999, 1 } }, None);
            await executor.SetKeyword("alpha", "alpha", None);
            // With a keyword set and a wrong one entered, the save is refused.
            await executor.EnterKeyword("wrong", None);
            var refused = await executor.OnStoreConfigurationAsyncCommand(port, None);
            await executor.EnterKeyword("alpha", None);
            // Removed so later tests on the shared device find no keyword.
            await executor.RemoveKeyword(None);
            var saved = await executor.OnStoreConfigurationAsyncCommand(port, None);
            await executor.OnDisconnectAsyncCommand(None);

            Assert.Equal("SETPARAM_RESULT does not match.", unknown.Error);
            Assert.Equal("Save command failed", refused.Error);
            Assert.True(saved.IsSuccess);
        }

        [Fact]
        public async Task ResetToDefaultRestoresTheDefaultConfiguration()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            // A copy taken before 2005 is altered; after the reset every parameter must match it.
            var defaults = new Dictionary<int, string>(_fixture.Device.Parameters);
            _fixture.Device.Parameters[2005] = "1";

            var reset = await executor.OnResetToDefaultAsyncCommand(None);
            await executor.OnDisconnectAsyncCommand(None);

            Assert.True(reset.IsSuccess, reset.Error);
            Assert.Equal(defaults, _fixture.Device.Parameters);
        }

        [Fact]
        public async Task RebootRestartsTheDevice()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            // The device's boot counter must rise by exactly one.
            var boots = _fixture.Device.BootCount;

            var reboot = await executor.OnRebootAsyncCommand(None);
            await executor.OnGetDeviceInfo(None);
            await executor.OnDisconnectAsyncCommand(None);

            Assert.True(reboot.IsSuccess);
            Assert.Equal(boots + 1, _fixture.Device.BootCount);
        }

        [Fact]
        public async Task KeywordIsSetCheckedChangedAndRemoved()
        {
            var (executor, current) = await _fixture.ConnectAsync();

            var set = await executor.SetKeyword("alpha", "alpha", None);
            Assert.True(set.Value.ResultSuccess && set.Value.IsSecured);
            Assert.Equal("alpha", current.Keyword);
            // One wrong entry uses up a retry: the status below shows 2 left.
            var wrong = await executor.EnterKeyword("wrong", None);
            Assert.False(wrong.Value.ResultSuccess || wrong.Value.IsAuthorized);
            // This is the port overload; the session is connected again before the test continues.
            var status = await executor.GetKeywordStatus(_fixture.Port, true, None);
            Assert.True(status.Value.IsSecured && !status.Value.IsAuthorized);
            Assert.Equal(2, status.Value.RetryLeft);
            Assert.True((await executor.OnConnectAsyncCommand(None)).IsSuccess);
            Assert.True((await executor.EnterKeyword("alpha", None)).Value.IsAuthorized);
            Assert.True((await executor.ChangeKeyword("alpha", "beta", None)).Value.ResultSuccess);
            Assert.Equal("beta", current.Keyword);
            // After the correct entry and the change, retries are back at 3.
            Assert.Equal(3, (await executor.GetKeywordStatus(None)).Value.RetryLeft);
            var removed = await executor.RemoveKeyword(None);
            await executor.OnDisconnectAsyncCommand(None);

            Assert.True(removed.Value.ResultSuccess && !removed.Value.IsSecured);
            // Removing the keyword also clears it from CurrentDevice.
            Assert.Null(current.Keyword);
        }

        [Fact]
        public async Task UnlockCodeIsReadAndAWrongUnlockIsRefused()
        {
            var (executor, _) = await _fixture.ConnectAsync();

            // The code is read through the port, so the session is connected again before the
            // unlock attempt.
            var code = await executor.OnGetUnlockCode(_fixture.Port, None);
            await executor.OnConnectAsyncCommand(None);
            // The unlock attempt with this code is expected to be refused.
            var unlock = await executor.UnlockDevice("00000000", None);
            await executor.OnDisconnectAsyncCommand(None);

            Assert.Equal(_fixture.Device.UnlockChallenge, code.Value);
            Assert.False(unlock.Value.ResultSuccess);
        }

        [Fact]
        public async Task SimPinIsCheckedAndChanged()
        {
            var (executor, _) = await _fixture.ConnectAsync();

            // The device's PIN is 1234. A wrong old PIN gives operation code "2" with "Operation
            // error"; then the PIN is changed and changed back.
            var wrong = await executor.OnSimPinOperationAsyncCommand(SimPinOperationCode.ChangePin, "9999", "5678", None);
            var changed = await executor.OnSimPinOperationAsyncCommand(SimPinOperationCode.ChangePin, "1234", "5678", None);
            var restored = await executor.OnSimPinOperationAsyncCommand(SimPinOperationCode.ChangePin, "5678", "1234", None);
            await executor.OnDisconnectAsyncCommand(None);

            Assert.Equal(("2", "Operation error"), (wrong.Value.OperationCode, wrong.Value.Result));
            Assert.True(changed.Value.Success && restored.Value.Success);
        }

        [Fact]
        public async Task BluetoothControlScansPairsAndClears()
        {
            var (executor, _) = await _fixture.ConnectAsync();
            const string address = "A1B2C3D4E5F6";

            // Value comes back as a general type and is cast to the concrete info class each
            // command answers with.
            Assert.True(((BluetoothControlInfoDefault)(await executor.EnableDiscoverable(None)).Value).Success);
            await executor.StartScan(None);
            Assert.True(((BluetoothControlInfoScanState)(await executor.GetScanState(None)).Value).Scanning);
            await executor.StopScan(None);
            Assert.False(((BluetoothControlInfoScanState)(await executor.GetScanState(None)).Value).Scanning);
            Assert.Equal("Sensor-1", ((BluetoothControlInfoDevList)(await executor.GetDiscoveredList(None)).Value).List[address]);
            await executor.StartPairing(address, None);
            // Pairing moves from result code 1 after starting to 2 once the device's pin is
            // entered.
            Assert.Equal(1, ((BluetoothControlInfoPairingState)(await executor.GetPairingStatus(None)).Value).ResultCode);
            await executor.EnterPin(DeviceStandIn.Device.PairingPin, None);
            Assert.Equal(2, ((BluetoothControlInfoPairingState)(await executor.GetPairingStatus(None)).Value).ResultCode);
            Assert.Equal(new[] { address }, ((BluetoothControlInfoDevList)(await executor.GetPairedList(None)).Value).List.Keys);
            Assert.True(((BluetoothControlInfoDefault)(await executor.ClearPairedByAddress(address, None)).Value).Success);
            // Clearing the same address twice fails the second time, because nothing is paired any
            // more.
            Assert.False(((BluetoothControlInfoDefault)(await executor.ClearPairedByAddress(address, None)).Value).Success);
            Assert.True(((BluetoothControlInfoDefault)(await executor.ClearAllPairedList(None)).Value).Success);
            Assert.Empty(((BluetoothControlInfoDevList)(await executor.GetPairedList(None)).Value).List);
            await executor.OnDisconnectAsyncCommand(None);
        }

        [Fact]
        public async Task CaptureLogReturnsTheLinesTheDeviceSent()
        {
            var (executor, _) = await _fixture.ConnectAsync();

            // Captures for 700 ms; the pattern accepts only whole GPS lines, each ending in '\r',
            // with nothing else.
            var log = await executor.CaptureLog(TimeSpan.FromMilliseconds(700), None);
            await executor.OnDisconnectAsyncCommand(None);

            Assert.Matches(@"^(\[GPS\] line \d+: sats 7, fix 1\r)+$", log.Value.ToString());
        }

        [Fact]
        public async Task EscapeTransparentModeIsAcknowledged()
        {
            var (executor, _) = await _fixture.ConnectAsync();

            var escaped = await executor.OnEscapeTranspMode(None);
            var version = _fixture.Device.BlueNrgVersion;
            // With no BlueNRG version on the device, escaping is expected to fail.
            _fixture.Device.BlueNrgVersion = null;
            var withoutModule = await executor.OnEscapeTranspMode(None);
            _fixture.Device.BlueNrgVersion = version;
            await executor.OnDisconnectAsyncCommand(None);

            Assert.True(escaped.IsSuccess, escaped.Error);
            Assert.Equal("Failed to exit transparent mode", withoutModule.Error);
        }
    }
}
