/*
 * Event data pairing a ReadRecordsState with a progress number that is 0 when the caller omits it.
 */
using System;

namespace UI.Core.Communication.Events
{
    public sealed class ReadRecordsEventArgs : EventArgs
    {
        public ReadRecordsEventArgs(ReadRecordsState state, int progress = 0)
        {
            State = state;
            Progress = progress;
        }

        public ReadRecordsState State { get; }

        public int Progress { get; }
    }
}
