/*
 * Runs firmware updates through a connected CommandExecutor against the shared device and checks
 * the result types and the progress events published on the process-wide Messenger. Configuration
 * writes a firmware file made of an ASCII header line and a run of counting bytes, so each test
 * can vary the header, size and IMEI. The device's answers are varied through fixture settings
 * such as UartBootModeStatus, which the tests set back when done. Dispose removes this class's
 * Messenger subscriptions so later tests do not feed old handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core.Communication.Events;
using UI.Core.Communication.Events.Notification;
using UI.Core.Communication.Models;
using UI.Core.EventMessenger;
using Xunit;

namespace UI.Core.Tests
{
    [Collection("Device")]
    public sealed class FirmwareTests : IDisposable
    {
        private readonly DeviceFixture _fixture;
        private readonly string _folder = Directory.CreateTempSubdirectory("firmware").FullName;

        public FirmwareTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        public void Dispose()
        {
            // Subscriptions are keyed by this test class's type, so both are removed here;
            // otherwise their handlers would keep collecting events from later tests.
            Messenger.Instance.UnSubscribe<FirmwareUpdatedEventArgs>(GetType());
            Messenger.Instance.UnSubscribe<CallbackNotificationEventArgs>(GetType());
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task UpdateFlashesTheImageAndReopensTheLink()
        {
            var (executor, current) = await _fixture.ConnectAsync();
            var states = new List<(FirmwareUpdateState, int)>();
            Messenger.Instance.Subscribe<FirmwareUpdatedEventArgs>(GetType(), e => states.Add((e.State, e.Progress)));
            // Saved so the device's versions can be put back after the two updates.
            var (old, oldBlueNrg) = (_fixture.Device.FirmwareVersion, _fixture.Device.BlueNrgVersion);

            // With 300 payload bytes, the expected sequence reports three transmitting steps, at
            // 33, 66 and 100.
            var result = await executor.UpdateFirmware(Configuration($"JXFW;03.28.09;{_fixture.Device.DeviceId};MAIN", 300, current.Imei), CancellationToken.None);
            // Copied now so the BlueNRG update's events do not enter the main comparison.
            var mainStates = states.ToArray();
            var info = await executor.OnGetDeviceInfo(CancellationToken.None);
            var blueNrg = Configuration($"JXFW;2.2.0;{_fixture.Device.DeviceId};BLUENRG", 10, current.Imei);
            blueNrg.BlueNrg = true;
            var blueNrgResult = await executor.UpdateFirmware(blueNrg, CancellationToken.None);
            // Disconnects and reads the info from the port again, which also returns the BlueNRG
            // version.
            await executor.OnDisconnectAsyncCommand(CancellationToken.None);
            var blueNrgInfo = await executor.OnGetDeviceInfoFromPort(_fixture.Port, ConnectionType.Serial, CancellationToken.None);
            (_fixture.Device.FirmwareVersion, _fixture.Device.BlueNrgVersion) = (old, oldBlueNrg);

            Assert.Equal(FirmwareUpdateResultType.Ok, result.Type);
            Assert.Equal(new[]
            {
                (FirmwareUpdateState.Initializing, 0), (FirmwareUpdateState.UartMode, 0), (FirmwareUpdateState.TransmittionStart, 0),
                (FirmwareUpdateState.Transmiting, 33), (FirmwareUpdateState.Transmiting, 66), (FirmwareUpdateState.Transmiting, 100),
                (FirmwareUpdateState.TransmittionEnd, 0), (FirmwareUpdateState.Rebooting, 0), (FirmwareUpdateState.Reconnected, 0)
            }, mainStates);
            Assert.True(info.IsSuccess, info.IsFailure ? info.Error : null);
            Assert.Equal(new Version(3, 28, 9), info.Value.FirmwareVersion);
            Assert.Equal((FirmwareUpdateResultType.Ok, new Version(3, 28, 9), "2.2.0"), (blueNrgResult.Type, blueNrgInfo.Value.FirmwareVersion, blueNrgInfo.Value.BlueFirmwareVersion));
        }

        [Theory]
        [InlineData(1, FirmwareUpdateResultType.FotaRunning)]
        [InlineData(2, FirmwareUpdateResultType.NoSdCard)]
        [InlineData(3, FirmwareUpdateResultType.AnotherPortRunning)]
        [InlineData(4, FirmwareUpdateResultType.NoFreeSpace)]
        public async Task UartBootModeStatusStopsTheUpdate(int status, FirmwareUpdateResultType expected)
        {
            var (executor, current) = await _fixture.ConnectAsync();
            // Any non-zero status stops the update with the matching result. It is set back to 0
            // so later tests update normally.
            _fixture.Device.UartBootModeStatus = status;

            var result = await executor.UpdateFirmware(Configuration($"JXFW;03.28.09;{_fixture.Device.DeviceId};MAIN", 10, current.Imei), CancellationToken.None);
            _fixture.Device.UartBootModeStatus = 0;

            Assert.Equal(expected, result.Type);
        }

        [Fact]
        public async Task UpdateRefusesAnInvalidFileAWrongImeiAnotherDevicesImageAndTheSameBlueNrgVersionAnsweredNo()
        {
            var (executor, current) = await _fixture.ConnectAsync();
            var asked = 0;
            // Answers No to every confirmation prompt and counts them; only the
            // same-BlueNRG-version case is expected to ask.
            Messenger.Instance.Subscribe<CallbackNotificationEventArgs>(GetType(), e =>
            {
                asked++;
                e.No();
            });
            var old = _fixture.Device.FirmwareVersion;

            // The header has only three fields, so the file is refused as invalid.
            var invalid = await executor.UpdateFirmware(Configuration($"JXFW;03.28.09;{_fixture.Device.DeviceId}", 10, current.Imei), CancellationToken.None);
            var wrongImei = await executor.UpdateFirmware(Configuration($"JXFW;03.28.09;{_fixture.Device.DeviceId};MAIN", 10, "356307042441014"), CancellationToken.None);
            var otherDevice = await executor.UpdateFirmware(Configuration("JXFW;03.28.09;OTHER;MAIN", 10, current.Imei), CancellationToken.None);
            var blueNrg = Configuration($"JXFW;{current.BlueFirmwareVersion};{_fixture.Device.DeviceId};BLUENRG", 10, current.Imei);
            blueNrg.BlueNrg = true;
            var sameBlueNrg = await executor.UpdateFirmware(blueNrg, CancellationToken.None);
            var info = await executor.OnGetDeviceInfo(CancellationToken.None);

            Assert.Equal(FirmwareUpdateResultType.InvalidFw, invalid.Type);
            Assert.Equal(FirmwareUpdateResultType.InvalidImei, wrongImei.Type);
            Assert.Equal(FirmwareUpdateResultType.NotAcceptedDeviceId, otherDevice.Type);
            Assert.Equal(FirmwareUpdateResultType.FwUpdateNotAllowed, sameBlueNrg.Type);
            Assert.Equal(1, asked);
            // None of the four attempts changed the device's firmware, and the session still
            // answers.
            Assert.Equal(old, _fixture.Device.FirmwareVersion);
            Assert.True(info.IsSuccess, info.IsFailure ? info.Error : null);
        }

        private FirmwareConfiguration Configuration(string header, int size, string imei)
        {
            // A new GUID name per call keeps the files of one test from overwriting each other.
            var path = Path.Combine(_folder, Guid.NewGuid() + ".fw");
            // The header ends with "\n"; the size bytes are 0, 1, 2 and so on cast to byte, so
            // they wrap after 255.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(header + "\n").Concat(Enumerable.Range(0, size).Select(i => (byte)i)).ToArray());
            return new FirmwareConfiguration { FilePath = path, IMEI = imei };
        }
    }
}
