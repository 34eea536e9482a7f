/*
 * Formats a Bluetooth control command as one ASCII text line ending in a carriage return. Each
 * Create overload picks the meta id from the enum type of its option.
 */
using System;
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands.BluetoothControlCommands
{
    /// <summary>
    /// `:bt_cmd:{meta id},{option}[,{argument}]`: meta id 0 scan, 1 control, 2 pairing; the option is the enum's value.
    /// </summary>
    public sealed class BluetoothControlCommand : ICommand
    {
        private BluetoothControlCommand(int metaId, Enum option, string argument)
        {
            // Example: meta id 1, option value 3 and argument "AB" give ":bt_cmd:1,3,AB". A null
            // argument drops the comma as well, while an empty argument leaves a trailing comma.
            var text = $":bt_cmd:{metaId},{Convert.ToInt32(option)}" + (argument == null ? string.Empty : "," + argument);
            Bytes = Encoding.ASCII.GetBytes(text + "\r");
        }

        public byte[] Bytes { get; }

        public static BluetoothControlCommand Create(BtScan option, string argument) => new BluetoothControlCommand(0, option, argument);

        public static BluetoothControlCommand Create(BtCtrl option, string argument) => new BluetoothControlCommand(1, option, argument);

        public static BluetoothControlCommand Create(BtPair option, string argument) => new BluetoothControlCommand(2, option, argument);
    }
}
