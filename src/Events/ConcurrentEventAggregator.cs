namespace Ralsatra.ApplicationFramework.Foundation.Events
{
    using System;
    using System.Collections.Concurrent;
    using Microsoft.Practices.Composite.Events;

    /// <summary>
    /// A concurrent event aggregator which is a thread safe implementation of IEventAggregator.
    /// </summary>
    public class ConcurrentEventAggregator : IEventAggregator
    {
        /// <summary>
        /// One event instance is kept per event type, keyed by the type itself.
        /// </summary>
        private readonly ConcurrentDictionary<Type, EventBase> events;

        /// <summary>
        /// Initializes a new instance of the Concurrent Event Aggregator.
        /// </summary>
        public ConcurrentEventAggregator()
        {
            this.events = new ConcurrentDictionary<Type, EventBase>();
        }

        /// <summary>
        /// Gets an instance of an object of type <typeparamref name="TEventType"/>.
        /// </summary>
        /// <typeparam name="TEventType">An object that is used to represent a type of event.</typeparam>
        /// <returns>An instance of <typeparamref name="TEventType"/>.</returns>
        public TEventType GetEvent<TEventType>() where TEventType : EventBase
        {
            // The factory may run on several threads at once, but every caller gets the single
            // stored instance. The event type needs a public parameterless constructor, or
            // creation throws.
            return this.events.GetOrAdd(typeof(TEventType), x => { return Activator.CreateInstance<TEventType>(); }) as TEventType;
        }
    }
}
