/*
 * Describes a status query sent as ".run_uart_boot_mode?" with CR and LF, together with the reply
 * prefix "<UPDATEFWST>:" and a ValueLength of 1 for a reader to use.
 */
using System.Text;
using SerialPortWrapper;

namespace UI.Core.Communication.Commands
{
    public sealed class UartBootModeStatusCommand : ICommand
    {
        public static readonly UartBootModeStatusCommand Default = new UartBootModeStatusCommand();

        private UartBootModeStatusCommand()
        {
            Bytes = Encoding.ASCII.GetBytes(".run_uart_boot_mode?\r\n");
            ResponseBase = "<UPDATEFWST>:";
            ValueLength = 1;
        }

        public string ResponseBase { get; }
        public int ValueLength { get; }
        public byte[] Bytes { get; }
    }
}
