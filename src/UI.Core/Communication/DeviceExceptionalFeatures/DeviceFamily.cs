/*
 * Lists device families; Undefined is value 0, so an unset DeviceFamily reads as Undefined.
 */
using FirmwareReader = Jalterex.Firmware.Reader;

namespace UI.Core.Communication.DeviceExceptionalFeatures
{
    public enum DeviceFamily
    {
        Undefined,
        FMB,
        FMX64,
        TAT
    }
}
