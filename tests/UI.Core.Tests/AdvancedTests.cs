/*
 * Drives a CommandExecutor through the advanced protocol against the fixture's Device, and checks
 * each command by its values, its errors and the device state afterwards. xUnit creates a new
 * instance for each test, so InitializeAsync connects before every test and DisposeAsync
 * disconnects after it. The fixture comes from the "Device" collection, so its Device is shared
 * with every test class in that collection. Several tests therefore put back what they change:
 * files, records, the lock password and TsmConnected.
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
using UI.Core.Communication.Models;
using UI.Core.Communication.Responses.AdvancedResponses.Parsers;
using UI.Core.Conventions;
using UI.Core.DeviceDataExport;
using UI.Core.Device;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Helpers.Enums;
using Xunit;

namespace UI.Core.Tests
{
    [Collection("Device")]
    public sealed class AdvancedTests : IAsyncLifetime
    {
        private static readonly CancellationToken None = CancellationToken.None;
        private readonly DeviceFixture _fixture;
        private CommandExecutor _executor;
        private CurrentDevice _current;

        public AdvancedTests(DeviceFixture fixture)
        {
            _fixture = fixture;
        }

        private DeviceStandIn.Device Device => _fixture.Device;

        /// <summary>
        /// Keeps the CurrentDevice of this connection as well, because the accelerometer test
        /// builds the log path from its type and IMEI.
        /// </summary>
        public async Task InitializeAsync() => (_executor, _current) = await _fixture.ConnectAsync();

        /// <summary>
        /// xUnit calls this after each test, whether it passed or failed.
        /// </summary>
        public Task DisposeAsync() => _executor.OnDisconnectAsyncCommand(None);

        /// <summary>
        /// Fails with the executor's error text when the call failed, then keys values by int,
        /// because each Key arrives as a boxed object. A duplicate id would make ToDictionary
        /// throw.
        /// </summary>
        private static Dictionary<int, object> Values(Configurator.Shared.Functional.Result<List<ResponseValue>> result)
        {
            Assert.True(result.IsSuccess, result.IsFailure ? result.Error : null);
            return result.Value.ToDictionary(value => Convert.ToInt32(value.Key), value => value.Value);
        }

        [Fact]
        public async Task StatusGroupsReadTheDevicesValues()
        {
            var status = Values(await _executor.OnGetInternalStatus(None));
            var io = Values(await _executor.OnGetIoStatus(None));
            var obd = Values(await _executor.OnGetObdStatus(None));
            var lvcan = Values(await _executor.OnGetLvcanStatus(None));

            // Values are boxed, and a boxed byte, ushort or uint is not equal to a boxed int of
            // the same number, so the casts also check the type each converter produced.
            Assert.Equal((uint)Device.BootCount, status[1]);
            Assert.Equal(Device.FirmwareVersion, status[2]);
            // Range(3, 4) gives ids 3, 4, 5 and 6, which are compared in order with the four
            // counters. The counters are read from the device's current array, so earlier resets
            // do not matter.
            Assert.Equal(Device.Counters, Enumerable.Range(3, 4).Select(id => (uint)status[id]));
            Assert.Equal(new[] { 179, 180, 181, 182 }, io.Keys);
            Assert.Equal((byte)45, obd[31]);
            Assert.Equal((ushort)72, lvcan[81]);
        }

        [Fact]
        public async Task ExtendedStatusGroupsReadTheDevicesValues()
        {
            var gnss = Values(await _executor.OnGetExtendedStatusGroup(ExtendedStatusDataGroups.Gnss, None));
            var gsm = Values(await _executor.OnGetExtendedStatusGroup(ExtendedStatusDataGroups.Gsm, None));

            // Comparing the whole dictionary shows that the GNSS group holds exactly these two
            // ids, both as bytes.
            Assert.Equal(new Dictionary<int, object> { { 21, (byte)9 }, { 22, (byte)1 } }, gnss);
            Assert.Equal("24602", gsm[31]);
        }

        [Fact]
        public async Task SingleValuesComeFromTheDevice()
        {
            var features = await _executor.GetSingleParameterData(DeviceStatusParameterId.StatusProtocolFeatures, None);
            var lls = await _executor.GetSenorsIds(SensorType.LLS, None);
            var dallas = await _executor.GetSenorsIds(SensorType.Dallas, None);
            var connected = await _executor.OnCheckTsmConnection(None);
            // TsmConnected is switched off only for the second check and switched back on before
            // the next call.
            Device.TsmConnected = false;
            var disconnected = await _executor.OnCheckTsmConnection(None);
            Device.TsmConnected = true;
            var programNumbers = await _executor.OnGetLvCanProgramNumbers(None);

            // The feature answer comes back as a frame, which the test parses itself. The sensor
            // ids, by contrast, arrive as plain bytes.
            Assert.Equal(StatusProtocolFeatures.ExtendedStatus, (StatusProtocolFeatures)SingleParameterDataResponseParser.GetValue(features.Value).Value);
            Assert.Equal(new byte[] { 0, 1, 0, 2 }, lls.Value);
            Assert.Equal("28FF641E0F1603A1", Convert.ToHexString(dallas.Value));
            Assert.True(connected.IsSuccess);
            Assert.Equal("No TSM connected", disconnected.Error);
            Assert.True(programNumbers.IsSuccess, programNumbers.IsFailure ? programNumbers.Error : null);
            Assert.Equal(new ushort[] { 0x0123, 0x0456 }, programNumbers.Value);
        }

        [Fact]
        public async Task CountersResetAndMicroSdFormats()
        {
            // Every counter starts at 9, so the all-zero array afterwards can only come from the
            // resets.
            Array.Fill(Device.Counters, 9u);
            // The file table is copied before the extra /sd/ file is added, so that file is not in
            // the copy and stays gone after the files are put back.
            var held = Device.Files.ToList();
            Device.Files["/sd/track.bin"] = new byte[] { 1 };

            var results = new[]
            {
                await _executor.OnResetSentData(None), await _executor.OnResetReceivedData(None),
                await _executor.OnResetSentSms(None), await _executor.OnResetReceivedSms(None), await _executor.OnFormatMicroSd(None),
            };

            Assert.All(results, result => Assert.True(result.IsSuccess, result.IsFailure ? result.Error : null));
            Assert.Equal(new uint[4], Device.Counters);
            // Formatting must remove every path starting with /sd/ and keep the rest. The
            // comparison is made as sequences, so order counts too.
            Assert.Equal(held.Where(file => !file.Key.StartsWith("/sd/")), Device.Files);
            held.ForEach(file => Device.Files[file.Key] = file.Value);
        }

        [Fact]
        public async Task SimAndIccidLocksFollowTheCodes()
        {
            // The calls share one device state in this order: binding makes the status Bound, and
            // the right activation code then makes it Unlocked.
            var wrongSim = await _executor.UnlockSimCardCommand("00000000", None);
            var sim = await _executor.UnlockSimCardCommand(Convert.ToHexString(Device.SimLockCode), None);
            var bind = await _executor.BindIccid(Device.IccidActivationCode, None);
            var bound = await _executor.GetIccidBindStatus(None);
            var wrongUnlock = await _executor.UnlockIccid("ACT-0000", None);
            var unlock = await _executor.UnlockIccid(Device.IccidActivationCode, None);
            var unlocked = await _executor.GetIccidBindStatus(None);

            Assert.Equal("Failed to unlock SIM. Provided unlock code is invalid.", wrongSim.Error);
            Assert.True(sim.IsSuccess);
            Assert.Equal(IccidBindReturnCode.Success, IccidBindResponseParser.GetValue(bind.Value).Value);
            Assert.Equal(IccidBindStatus.Bound, IccidBindStatusResponseParser.GetValue(bound.Value).Value);
            Assert.Equal(IccidUnlockReturnCode.InvalidCode, IccidUnlockResponseParser.GetValue(wrongUnlock.Value).Value);
            Assert.Equal(IccidUnlockReturnCode.Success, IccidUnlockResponseParser.GetValue(unlock.Value).Value);
            Assert.Equal(IccidBindStatus.Unlocked, IccidBindStatusResponseParser.GetValue(unlocked.Value).Value);
        }

        [Fact]
        public async Task OutputsToggleAndLockCommandsRun()
        {
            // Output 2 is read back as id 180 of the IO status group. Unboxing to byte throws
            // unless that value is a byte.
            await _executor.ToggleOnDout(2, None);
            var on = Values(await _executor.OnGetIoStatus(None))[180];
            await _executor.ToggleOffDout(2, None);
            var off = Values(await _executor.OnGetIoStatus(None))[180];
            var type = new ByteDynamicProperty("1", 1, 0, 255, 12);
            type.ResetToDefault();
            var address = new StringDynamicProperty(DeviceStandIn.Device.LockAddress, 0, 12);
            address.ResetToDefault();
            var tstLock = new TstLock { Number = 1, SelectedType = type, MacAddress = address };
            tstLock.PasswordModel.CurrentPassword = "lock01";
            tstLock.PasswordModel.NewPassword = "lock02";

            var connect = await _executor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.ConnectToLock, None);
            var status = await _executor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.UpdateLockStatus, None);
            var unlock = await _executor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.UnlockLock, None);
            var change = await _executor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.LockPasswordChange, None);
            // The first change moves the password from lock01 to lock02, so repeating it with
            // lock01 is refused. The swapped call after it puts lock01 back on the shared device,
            // and its result is not checked.
            var stale = await _executor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.LockPasswordChange, None);
            (tstLock.PasswordModel.CurrentPassword, tstLock.PasswordModel.NewPassword) = ("lock02", "lock01");
            await _executor.ExecuteLockCommand(tstLock, AdvancedCommand.CommandId.LockPasswordChange, None);

            Assert.Equal(((byte)1, (byte)0), ((byte)on, (byte)off));
            Assert.All(new[] { connect, status, unlock, change }, result => Assert.True(result.IsSuccess, result.IsFailure ? result.Error : null));
            Assert.Equal("Invalid password", stale.Error);
        }

        [Fact]
        public async Task BleDevicesAndServicesAreDiscovered()
        {
            var devices = Values(await _executor.DiscoverBleDevices(None));
            var services = await _executor.GetBleServices(Convert.FromHexString(DeviceStandIn.Device.LockAddress), None);
            Device.CorruptCrcFrame = 2;
            var devicesLost = await _executor.DiscoverBleDevices(None);
            // Set again before the service query, which must then fail with the same "CRC" error
            // as the device discovery.
            Device.CorruptCrcFrame = 2;
            var servicesLost = await _executor.GetBleServices(Convert.FromHexString(DeviceStandIn.Device.LockAddress), None);

            // Id 1 carries the address as raw bytes, compared as hex with LockAddress.
            Assert.Equal(DeviceStandIn.Device.LockAddress, Convert.ToHexString((byte[])devices[1]));
            Assert.Equal("Sensor-1", devices[101]);
            // Services are compared in order and by value only; their keys are not checked.
            Assert.Equal(new object[] { "180F", "180A" }, services.Value.Select(value => value.Value));
            Assert.Equal(("CRC", "CRC"), (devicesLost.Error, servicesLost.Error));
        }

        [Fact]
        public async Task AccelerometerCaptureIsUploadedToItsLog()
        {
            // An argument of 0 is refused with the allocation error, while 2 starts a capture that
            // stop and upload then complete.
            var noMemory = await _executor.StartCaptureAcc(0, None);
            var start = await _executor.StartCaptureAcc(2, None);
            var stop = await _executor.StopCaptureAcc(None);
            var upload = await _executor.UploadAccData(_fixture.Directory, None);
            Device.CorruptCrcFrame = 3;
            var uploadLost = await _executor.UploadAccData(_fixture.Directory, None);

            Assert.Equal("Failed to allocate memory", noMemory.Error);
            Assert.True(start.IsSuccess && stop.IsSuccess);
            Assert.True(upload.IsSuccess, upload.IsFailure ? upload.Error : null);
            // The path is rebuilt from the connected device's type and IMEI and the directory
            // given to UploadAccData, so this reads the log that the upload wrote.
            var lines = File.ReadAllLines(new AccelerometerExport(_current.FmType, _current.Imei, _fixture.Directory).LogPath);
            Assert.Equal(50, lines.Length);
            // The last of the 50 lines begins with the time of upload.Value[1], formatted as
            // yyyy-MM-dd HH:mm:ss.
            Assert.Equal($"{upload.Value[1].DateTime:yyyy-MM-dd HH:mm:ss}:0960;24;-24;1000", lines[49]);
            Assert.Equal("CRC", uploadLost.Error);
        }

        [Fact]
        public async Task RecordsAreReadKeptOrDeleted()
        {
            // Records are copied first, because after the deleting read the device reports none.
            // The copy is appended back before the assertions.
            var held = Device.Records.ToList();
            var file = new FileInfo(Path.Combine(_fixture.Directory, "records.bin"));
            var events = new List<ReadRecordsState>();
            // One list gathers the events of all three reads. Its first two entries come from the
            // first read, and its last entry is the last event any of the reads raised.
            _executor.ReadRecords += (_, args) => events.Add(args.State);

            var kept = await _executor.OnReadRecordsAsyncCommand(file, None, false);
            var keptBytes = File.ReadAllBytes(file.FullName);
            var deleted = await _executor.OnReadRecordsAsyncCommand(file, None, true);
            var deletedBytes = File.ReadAllBytes(file.FullName);
            var empty = await _executor.OnReadRecordsAsyncCommand(file, None, true);
            Device.Records.AddRange(held);

            Assert.True(kept.IsSuccess && deleted.IsSuccess);
            // The file begins with the bytes 0 and 15, then the IMEI as ASCII, then every record
            // back to back in its original order.
            var expected = new byte[] { 0, 15 }.Concat(Encoding.ASCII.GetBytes(Device.Imei)).Concat(held.SelectMany(r => r));
            Assert.Equal(expected, keptBytes);
            // The deleting read writes the same bytes as the keeping read. Only the third read,
            // with its "There are no records" error, shows that the records were removed.
            Assert.Equal(keptBytes, deletedBytes);
            Assert.Equal("There are no records", empty.Error);
            Assert.Equal(new[] { ReadRecordsState.Initializing, ReadRecordsState.TotalRecordsCount }, events.Take(2));
            Assert.Contains(ReadRecordsState.ValidRecordsCount, events);
            Assert.Equal(ReadRecordsState.TransmittionEnd, events.Last());
        }

        [Fact]
        public async Task LoginIdsAreListed()
        {
            var ids = await _executor.GetLoginIds(None);

            Assert.True(ids.IsSuccess, ids.IsFailure ? ids.Error : null);
            Assert.Equal(new ulong[] { 1001, 1002 }, ids.Value);
        }

        /// <summary>
        /// On Ack, the answer comes back as text: the same eight Dallas bytes as in the
        /// single-values test, joined by dashes. Command 0x0099 is answered with Nack, and its text
        /// becomes the failure.
        /// </summary>
        [Theory]
        [InlineData(AdvancedCommand.CommandId.RequestDallasTemperatureIds, true, "28-FF-64-1E-0F-16-03-A1")]
        [InlineData((AdvancedCommand.CommandId)0x0099, false, "Unknown command")]
        public async Task DynamicCommandGivesTheAckTextOrTheNackFailure(AdvancedCommand.CommandId command, bool ack, string text)
        {
            var args = new StatusTransferArgs
            {
                RequestId = command, ResponseAckId = AdvancedCommand.ResponseId.Ack, ResponseNackId = AdvancedCommand.ResponseId.Nack,
                PayloadBytes = Array.Empty<byte>(), ResponseTimeout = 5000,
            };

            var result = await _executor.OnExecuteDynamicCommand(None, args);

            Assert.Equal(ack, result.IsSuccess);
            Assert.Equal(text, ack ? result.Value : result.Error);
        }

        [Fact]
        public async Task FrameWithABadCrcIsRefused()
        {
            // With this flag set to 1, a plain reset is expected to fail with the error "CRC"
            // rather than succeed.
            Device.CorruptCrcFrame = 1;

            var result = await _executor.OnResetSentData(None);

            Assert.Equal("CRC", result.Error);
        }
    }
}
