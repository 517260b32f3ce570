// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events): only the members the session module uses.
namespace Microsoft.Practices.Prism.Events
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Hands out one event object per event type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Returns the single instance of the event type, creating it on first request.
        /// </summary>
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    /// <summary>
    /// Keeps one instance per event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        /// <summary>
        /// Returns the single instance of the event type, creating it on first request.
        /// </summary>
        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (this.events)
            {
                EventBase existing;
                if (!this.events.TryGetValue(typeof(TEvent), out existing))
                {
                    existing = new TEvent();
                    this.events.Add(typeof(TEvent), existing);
                }

                return (TEvent)existing;
            }
        }
    }

    /// <summary>
    /// Base of all aggregated events.
    /// </summary>
    public abstract class EventBase
    {
    }

    /// <summary>
    /// An event with a payload, delivered on the publisher's thread to every subscriber.
    /// </summary>
    /// <typeparam name="TPayload">The payload type.</typeparam>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Adds a subscriber.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            lock (this.subscribers)
            {
                this.subscribers.Add(action);
            }
        }

        /// <summary>
        /// Removes the first subscription of an equal delegate.
        /// </summary>
        public void Unsubscribe(Action<TPayload> action)
        {
            lock (this.subscribers)
            {
                int index = this.subscribers.FindIndex(s => s.Equals(action));
                if (index >= 0)
                {
                    this.subscribers.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Calls every subscriber with the payload.
        /// </summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (this.subscribers)
            {
                current = this.subscribers.ToArray();
            }

            foreach (var subscriber in current)
            {
                subscriber(payload);
            }
        }
    }
}
