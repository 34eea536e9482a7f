/*
 * Holds mutable state about one device: its port and connection type, protocol version and status
 * features, connection flags, identity strings and hardware information. Every property except
 * HardwareInfo is settable, so other code fills them in as it learns about the device.
 * ProtocolVersion reads 1.0 until set. HardwareInfo is created with the object and its reference
 * cannot be replaced.
 */
using System;
using SerialPortWrapper;
using UI.Core.Communication;
using UI.Core.Communication.DeviceExceptionalFeatures;
using UI.Core.Conventions;

namespace UI.Core.Device
{
    /// <summary>
    /// The device the shell works with: where it is, how it is reached and what it is.
    /// </summary>
    public sealed class CurrentDevice
    {
        public string Port { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public Version ProtocolVersion { get; set; } = new Version(1, 0);

        public StatusProtocolFeatures StatusProtocolFeatures { get; set; }

        public bool Initialized { get; set; }

        public bool Connected { get; set; }

        public IDeviceFeatures DeviceFeatures { get; set; }

        public HardwareInformation HardwareInfo { get; } = new HardwareInformation();

        public string Imei { get; set; }

        public string FmType { get; set; }

        public string Keyword { get; set; }

        public bool KeywordSupported { get; set; }

        public string BlueFirmwareVersion { get; set; }

        public bool WorksFromBatteryOnly { get; set; }
    }
}
