using System.IO;

namespace UI.Core.DeviceDataExport
{
    /// <summary>
    /// Where the accelerometer log of a device is written.
    /// </summary>
    public sealed class AccelerometerExport
    {
        public AccelerometerExport(string fmType, string imei, string logDir)
        {
            LogPath = Path.Combine(logDir, $"{fmType}_{imei}_acc.log");
        }

        public string LogPath { get; }
    }
}
