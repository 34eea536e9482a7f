// Stand-in for Jalterex.FirmwareUpdater.Events (outside library): the notifications a flash operation raises.
using System;

namespace Jalterex.FirmwareUpdater.Events
{
    public enum FlashOperationState
    {
        UartModeStarted,
        FlashingStarted,
        UartModeTransmit,
        FlashingCompleted,
        UartModeFinished
    }

    public abstract class FlashOperationEventArgs : EventArgs
    {
        protected FlashOperationEventArgs(FlashOperationState state)
        {
            State = state;
        }

        public FlashOperationState State { get; }
    }

    public sealed class FlashOperationStartEventArgs : FlashOperationEventArgs
    {
        public FlashOperationStartEventArgs(FlashOperationState state)
            : base(state)
        {
        }
    }

    public sealed class FlashOperationProgressEventArgs : FlashOperationEventArgs
    {
        public FlashOperationProgressEventArgs(FlashOperationState state, int index, int count)
            : base(state)
        {
            Index = index;
            Count = count;
        }

        public int Index { get; }
        public int Count { get; }
    }

    public sealed class FlashOperationCompletedEventArgs : FlashOperationEventArgs
    {
        public FlashOperationCompletedEventArgs(FlashOperationState state)
            : base(state)
        {
        }
    }

    public sealed class FlashOperationEvents
    {
        public event EventHandler<FlashOperationEventArgs> Notification;

        internal void Raise(FlashOperationEventArgs e) => Notification?.Invoke(this, e);
    }
}
