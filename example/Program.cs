/*
 * Runs one session against the device on the serial path given as the sole argument: reads its
 * info from the port, stores the IMEI and features on the device object, connects, lists the
 * configuration, writes parameter 2004, reads it back and disconnects. Only a wrong argument count
 * (exit 2) or a failed info read (exit 1) stops it early; any other failure is printed, and the
 * run still returns 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SerialPortWrapper;
using UI.Core;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Device;

namespace Example
{
    /// <summary>
    /// Reads a tracker's info and configuration on a serial path, changes one parameter and reads it back.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example <serial path>");
                return 2;
            }

            var device = new CurrentDevice { Port = args[0], ConnectionType = ConnectionType.Serial };
            var executor = new CommandExecutor(device);

            var info = await executor.OnGetDeviceInfoFromPort(device.Port, device.ConnectionType, CancellationToken.None);
            if (info.IsFailure)
            {
                Console.Error.WriteLine($"No device: {info.Error}");
                return 1;
            }

            Console.WriteLine($"IMEI {info.Value.Imei}, firmware {info.Value.FirmwareVersion}, hardware {info.Value.HwVersion}, SIM1 {info.Value.Sim1Status}, BlueNRG {info.Value.BlueFirmwareVersion}");
            // Filled in from the info on the same device object the executor was constructed with,
            // before the connect.
            device.Imei = info.Value.Imei;
            device.DeviceFeatures = new TatFeatures(info.Value);

            Console.WriteLine($"Connect: {Describe(await executor.OnConnectAsyncCommand(CancellationToken.None, true))}");
            var parameters = await executor.OnReadConfigurationAsyncCommand(CancellationToken.None);
            Console.WriteLine($"Configuration: {(parameters.IsSuccess ? string.Join(", ", parameters.Value.Select(p => $"{p.Key}={p.Value}")) : parameters.Error)}");

            // The write's Result is only printed, so a failed write does not stop the read back
            // below.
            var write = await executor.OnStoreConfigurationAsyncCommand(new Dictionary<int, object> { { 2004, "tracker.example.org" } }, CancellationToken.None);
            Console.WriteLine($"Write 2004=tracker.example.org: {Describe(write)}");
            var readBack = await executor.OnReadConfigurationAsyncCommand(CancellationToken.None);
            // Compares the key's text with "2004", so any key type works; when no entry matches,
            // the line ends empty after the colon.
            Console.WriteLine($"Read back 2004: {(readBack.IsSuccess ? readBack.Value.FirstOrDefault(p => p.Key.ToString() == "2004")?.Value : readBack.Error)}");

            Console.WriteLine($"Disconnect: {Describe(await executor.OnDisconnectAsyncCommand(CancellationToken.None))}");
            return 0;
        }

        private static string Describe(Configurator.Shared.Functional.Result result) => result.IsSuccess ? "ok" : result.Error;
    }
}
