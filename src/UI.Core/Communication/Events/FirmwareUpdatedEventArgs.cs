/*
 * Event data for a staged process: an address, the current stage, a progress number and free-text
 * details, all fixed at construction.
 */
using System;

namespace UI.Core.Communication.Events
{
    /// <summary>
    /// Stages are numbered from 0 in the listed order, Initializing 0 through Reconnected 6, so
    /// reordering changes their values.
    /// </summary>
    public enum FirmwareUpdateState
    {
        Initializing,
        UartMode,
        TransmittionStart,
        Transmiting,
        TransmittionEnd,
        Rebooting,
        Reconnected
    }

    public class FirmwareUpdatedEventArgs : EventArgs
    {
        public FirmwareUpdatedEventArgs(string address, FirmwareUpdateState state, int progress, string details)
        {
            Address = address;
            State = state;
            Progress = progress;
            Details = details;
        }

        public string Address { get; }
        public FirmwareUpdateState State { get; }
        public int Progress { get; }
        public string Details { get; }
    }
}
