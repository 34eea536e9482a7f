/*
 * Starts socat with two linked pseudo-terminals in a temporary folder, runs the Device's loop on
 * end A in a background thread and hands tests end B as Port. ConnectAsync reads the device info
 * through the port, copies it into a CurrentDevice and then connects, returning a session ready
 * for commands. Through the "Device" collection, one fixture is shared by every test class that
 * joins it, so the device's state carries over between tests. Dispose cancels the device loop,
 * stops socat and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Device;
using Xunit;

namespace UI.Core.Tests
{
    /// <summary>
    /// A PTY pair made by socat: the tracker stand-in serves one end, the library opens the other.
    /// </summary>
    public sealed class DeviceFixture : IDisposable
    {
        private readonly Process _socat;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly Thread _thread;

        public DeviceFixture()
        {
            Directory = System.IO.Directory.CreateTempSubdirectory("tracker").FullName;
            var deviceEnd = Path.Combine(Directory, "A");
            Port = Path.Combine(Directory, "B");
            // raw,echo=0 on both ends passes bytes through unchanged with nothing echoed back.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={deviceEnd} pty,raw,echo=0,link={Port}");
            // Waits at most 100 × 50 ms = 5 s for both links to appear, and goes on either way.
            for (var i = 0; i < 100 && !(File.Exists(deviceEnd) && File.Exists(Port)); i++)
            {
                Thread.Sleep(50);
            }

            Device = new DeviceStandIn.Device(deviceEnd);
            // A background thread cannot keep the test process alive if the device loop fails to
            // stop.
            _thread = new Thread(() => Device.Run(_stop.Token)) { IsBackground = true };
            _thread.Start();
        }

        public string Directory { get; }

        public string Port { get; }

        public DeviceStandIn.Device Device { get; }

        /// <summary>
        /// The executor as the shell makes it: on the device's port, with its info read from the port.
        /// </summary>
        public async Task<(CommandExecutor Executor, CurrentDevice Current)> ConnectAsync(ConnectionType connectionType = ConnectionType.Serial)
        {
            var current = new CurrentDevice { Port = Port, ConnectionType = connectionType };
            var executor = new CommandExecutor(current);
            var info = await executor.OnGetDeviceInfoFromPort(Port, connectionType, CancellationToken.None);
            Assert.True(info.IsSuccess, info.IsFailure ? info.Error : null);
            // The identity is stored before connecting; a CurrentDevice without it is refused with
            // "Device not connected" (see SessionTests).
            current.Imei = info.Value.Imei;
            current.FmType = info.Value.HwVersion;
            current.KeywordSupported = info.Value.KeywordSupported;
            current.BlueFirmwareVersion = info.Value.BlueFirmwareVersion;
            current.DeviceFeatures = new TatFeatures(info.Value);
            var connected = await executor.OnConnectAsyncCommand(CancellationToken.None, true);
            Assert.True(connected.IsSuccess, connected.IsFailure ? connected.Error : null);
            return (executor, current);
        }

        public void Dispose()
        {
            _stop.Cancel();
            // Waits at most one second for the loop to see the cancellation before the device and
            // socat are torn down.
            _thread.Join(1000);
            Device.Dispose();
            _socat.Kill();
            _socat.Dispose();
            System.IO.Directory.Delete(Directory, true);
        }
    }

    [CollectionDefinition("Device")]
    public sealed class DeviceCollection : ICollectionFixture<DeviceFixture>
    {
    }
}
