/*
 * Event data carrying a single path string, read-only after construction.
 */
using System;

namespace UI.Core.Communication.Events.FileDownload
{
    public sealed class DeleteFileEventArgs : EventArgs
    {
        public DeleteFileEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
