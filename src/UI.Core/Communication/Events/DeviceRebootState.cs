/*
 * Stages of a device reboot as reported through events: Starting, a stage needing a device info
 * update, then Completed or Failed.
 */
namespace UI.Core.Communication.Events
{
    public enum DeviceRebootState
    {
        Starting,
        DeviceInfoUpdateRequired,
        Completed,
        Failed
    }
}
