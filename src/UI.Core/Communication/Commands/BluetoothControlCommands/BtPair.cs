/*
 * Names the Bluetooth pairing requests: querying pairing status, pairing to an address, and
 * entering a PIN.
 */
namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    public enum BtPair
    {
        GetPairingStatus,

        StartPairingByAddress,

        EnterPin,
    }
}
