/*
 * Names the Bluetooth control requests for listing discovered or paired devices and clearing
 * pairings.
 */
namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    public enum BtCtrl
    {
        GetDiscovered,

        GetPaired,

        ClearAllPaired,

        ClearPairedByAddress,
    }
}
