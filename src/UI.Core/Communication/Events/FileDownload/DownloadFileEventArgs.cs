/*
 * Event data carrying a current count and a total count, both read-only after construction.
 */
using System;

namespace UI.Core.Communication.Events.FileDownload
{
    public sealed class DownloadFileEventArgs : EventArgs
    {
        public DownloadFileEventArgs(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; }

        public int Total { get; }
    }
}
