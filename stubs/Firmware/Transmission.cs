// Stand-in for Jalterex.Firmware (outside library): the transmission progress message and the UART boot-mode status.
using System;

namespace Jalterex.Firmware
{
    public enum TransmissionState
    {
        Start,
        HeaderReceived,
        RecordsCountPacketReceived,
        RecordsPacketReceived,
        End,
        CorruptedRecordsCount,

        // The names the records reader listens for; one state, two names.
        Initializing = Start,
        TotalRecordsCount = HeaderReceived,
        ValidRecordsCount = RecordsCountPacketReceived,
        TransmittionEnd = End
    }

    public sealed class TransmissionEventArgs : EventArgs
    {
        public TransmissionEventArgs(TransmissionState state, int progress)
        {
            State = state;
            Progress = progress;
        }

        public TransmissionState State { get; }
        public int Progress { get; }
    }

    // The device answers ".run_uart_boot_mode?" with "<UPDATEFWST>:<digit>".
    public enum UartBootModeStatusType
    {
        Ready = 0,
        FotaRunning = 1,
        NoSdCard = 2,
        AnotherPortRunning = 3,
        NoFreeSpace = 4
    }
}
