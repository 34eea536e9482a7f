/*
 * Describes what TAT-family devices support: statuses depend on firmware version, UART boot mode
 * is always available, and no per-link timeouts are defined for storing configuration or
 * formatting the SD card.
 */
using System.Collections.Generic;
using SerialPortWrapper;

namespace UI.Core.Communication.DeviceExceptionalFeatures
{
    public sealed class TatFeatures : IDeviceFeatures
    {
        public const string Name = "TAT";

        public static readonly IReadOnlyCollection<string> Hardwares = new List<string>
        {
            "TAT1:1"
        };

        private readonly DeviceInfo _deviceInfo;

        public TatFeatures(DeviceInfo deviceInfo)
        {
            _deviceInfo = deviceInfo;
        }

        public bool Statuses()
        {
            // Version comparison goes by major, minor, then build, so firmware 1.0.19 returns
            // false and 1.0.20 or 2.0.0 returns true.
            return _deviceInfo.FirmwareVersion >= new System.Version(1, 0, 20);
        }

        public bool UartBootModeSupported()
        {
            return true;
        }

        public Dictionary<LinkType, int> StoreConfigurationTimeouts()
        {
            // The returned dictionary is new and empty, so no link type has a timeout entry.
            return new();
        }

        public Dictionary<LinkType, int> FormatSdCardTimeouts()
        {
            return new();
        }

        public DeviceFamily GetFamily()
        {
            return DeviceFamily.TAT;
        }
    }
}
