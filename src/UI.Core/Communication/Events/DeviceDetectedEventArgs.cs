using System;

namespace UI.Core.Communication.Events
{
    /// <summary>
    /// Carries no data, so the event itself is the whole message to its handlers.
    /// </summary>
    public sealed class DeviceDetectedEventArgs : EventArgs
    {
    }
}
