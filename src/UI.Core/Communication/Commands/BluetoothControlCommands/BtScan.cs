/*
 * Names the Bluetooth scan requests; StopScan is first, so it is value 0 and the default.
 */
namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    public enum BtScan
    {
        StopScan,

        StartScan,

        GetScanState,

        EnableDiscoverable
    }
}
