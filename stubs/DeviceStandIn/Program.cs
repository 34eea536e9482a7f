// Stand-in for the GPS tracker (a device): serves the tracker on one end of a PTY pair until stopped.
using System;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DeviceStandIn <serial path>");
                return 2;
            }

            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };

            using var device = new Device(args[0]);
            Console.WriteLine($"Tracker stand-in serving {args[0]}");
            device.Run(stop.Token);
            return 0;
        }
    }
}
