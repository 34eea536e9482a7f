using System;

namespace UI.Core.Communication.Events.Notification
{
    /// <summary>
    /// An empty payload for notification events; handlers learn nothing beyond the raise itself.
    /// </summary>
    public sealed class NotificationEventArgs : EventArgs
    {
    }
}
