/*
 * Describes per-device capabilities: whether statuses and UART boot mode are supported,
 * per-LinkType timeouts for storing configuration and formatting the SD card, and the device
 * family. IConnectionManager's StoreConfiguration and FormatMicroSd take it as an argument.
 */
using SerialPortWrapper;
using System.Collections.Generic;

namespace UI.Core.Communication.DeviceExceptionalFeatures
{
    public interface IDeviceFeatures
    {
        bool Statuses();

        bool UartBootModeSupported();

        Dictionary<LinkType, int> StoreConfigurationTimeouts();

        Dictionary<LinkType, int> FormatSdCardTimeouts();

        DeviceFamily GetFamily();
    }
}
