using System;

namespace UI.Core.Communication.Events.Presets
{
    /// <summary>
    /// Event data with no members; raising the event is the only information passed.
    /// </summary>
    public sealed class PresetsEventArgs : EventArgs
    {
    }
}
