/*
 * Routes messages by type to subscriber callbacks kept in one shared dictionary. A subscriber type
 * holds at most one handler per message type, so a second Subscribe replaces the first. Send
 * copies the matching handlers under the lock and invokes them outside it, so a handler can
 * subscribe or unsubscribe without blocking on the lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace UI.Core.EventMessenger
{
    /// <summary>
    /// Hands messages from the library to whoever subscribed to their type.
    /// </summary>
    public sealed class Messenger
    {
        private readonly object _lock = new object();
        private readonly Dictionary<(Type Subscriber, Type Message), Delegate> _subscriptions = new Dictionary<(Type, Type), Delegate>();

        public static Messenger Instance { get; } = new Messenger();

        public void Subscribe<T>(Type subscriber, Action<T> action)
        {
            lock (_lock)
            {
                _subscriptions[(subscriber, typeof(T))] = action;
            }
        }

        public void UnSubscribe<T>(Type subscriber)
        {
            lock (_lock)
            {
                _subscriptions.Remove((subscriber, typeof(T)));
            }
        }

        public void Send<T>(T message)
        {
            List<Action<T>> actions;
            lock (_lock)
            {
                // Handlers are picked by their delegate type, so handlers registered for unrelated
                // message types are skipped.
                actions = _subscriptions.Values.OfType<Action<T>>().ToList();
            }

            actions.ForEach(action => action(message));
        }

        /// <summary>
        /// Sends the parameter's id and selected value each time the source changes.
        /// </summary>
        public void Register<T>(T source, Func<T, object> selector, int parameterId)
            where T : INotifyPropertyChanged
        {
            // Each property change of the source sends a KeyValuePair<int, object> holding the
            // parameter id and the freshly selected value, which reaches subscribers of that
            // message type.
            source.PropertyChanged += (_, _) => Send(new KeyValuePair<int, object>(parameterId, selector(source)));
        }
    }
}
