/*
 * Event data holding two read-only counts, a current one and a total, fixed when the instance is
 * built.
 */
using System;

namespace UI.Core.Communication.Events.CertificateUpload
{
    public sealed class CertificateUploadingFileEventArgs : EventArgs
    {
        public CertificateUploadingFileEventArgs(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; }

        public int Total { get; }
    }
}
