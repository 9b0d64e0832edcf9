// Stand-in for the event aggregation part of Prism 2 ("Microsoft.Practices.Composite" and
// "Microsoft.Practices.Composite.Presentation"), which is not served here. It holds only the
// members this framework calls, written from those callers; publishing really delivers to the
// live subscriptions. Subscriptions run on the publisher's thread (the framework's own events
// marshal through RalsatraDispatcherEventSubscription).
namespace Microsoft.Practices.Composite.Events
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Hands out one event instance per event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase;
    }

    /// <summary>
    /// Identifies one subscription; compared by reference.
    /// </summary>
    public class SubscriptionToken
    {
    }

    /// <summary>
    /// A subscription as the event sees it.
    /// </summary>
    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>
        /// Returns what publishing calls with the published arguments, or null once the
        /// subscriber is gone.
        /// </summary>
        Action<object[]> GetExecutionStrategy();
    }

    /// <summary>
    /// A reference to a delegate, held strongly or weakly.
    /// </summary>
    public interface IDelegateReference
    {
        /// <summary>
        /// Gets the delegate, or null once a weakly held target has been collected.
        /// </summary>
        Delegate Target { get; }
    }

    /// <summary>
    /// Holds a delegate strongly when kept alive, else only a weak reference to its target.
    /// </summary>
    public class DelegateReference : IDelegateReference
    {
        private readonly Delegate strongReference;
        private readonly WeakReference weakTarget;
        private readonly MethodInfo method;
        private readonly Type delegateType;

        public DelegateReference(Delegate target, bool keepReferenceAlive)
        {
            if (keepReferenceAlive)
            {
                this.strongReference = target;
            }
            else
            {
                this.weakTarget = new WeakReference(target.Target);
                this.method = target.Method;
                this.delegateType = target.GetType();
            }
        }

        public Delegate Target
        {
            get
            {
                if (this.strongReference != null)
                {
                    return this.strongReference;
                }

                if (this.method.IsStatic)
                {
                    return Delegate.CreateDelegate(this.delegateType, null, this.method);
                }

                object target = this.weakTarget.Target;
                return target == null ? null : Delegate.CreateDelegate(this.delegateType, target, this.method);
            }
        }
    }

    /// <summary>
    /// A subscription that calls its action with the payload when its filter accepts it.
    /// </summary>
    public class EventSubscription<TPayload> : IEventSubscription
    {
        private readonly IDelegateReference actionReference;
        private readonly IDelegateReference filterReference;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
        {
            this.actionReference = actionReference;
            this.filterReference = filterReference;
        }

        public Action<TPayload> Action
        {
            get { return (Action<TPayload>)this.actionReference.Target; }
        }

        public Predicate<TPayload> Filter
        {
            get { return (Predicate<TPayload>)this.filterReference.Target; }
        }

        public SubscriptionToken SubscriptionToken { get; set; }

        public virtual Action<object[]> GetExecutionStrategy()
        {
            Action<TPayload> action = this.Action;
            Predicate<TPayload> filter = this.Filter;
            if (action == null || filter == null)
            {
                return null;
            }

            return arguments =>
            {
                TPayload argument = (TPayload)arguments[0];
                if (filter(argument))
                {
                    this.InvokeAction(action, argument);
                }
            };
        }

        public virtual void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            action(argument);
        }
    }

    /// <summary>
    /// Base of all events: keeps the subscriptions and publishes to the live ones.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<IEventSubscription> subscriptions = new List<IEventSubscription>();

        /// <summary>
        /// Gets the subscriptions; callers lock the collection while they use it.
        /// </summary>
        protected ICollection<IEventSubscription> Subscriptions
        {
            get { return this.subscriptions; }
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (this.Subscriptions)
            {
                this.subscriptions.RemoveAll(subscription => subscription.SubscriptionToken == token);
            }
        }

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            eventSubscription.SubscriptionToken = new SubscriptionToken();
            lock (this.Subscriptions)
            {
                this.subscriptions.Add(eventSubscription);
            }

            return eventSubscription.SubscriptionToken;
        }

        /// <summary>
        /// Drops the subscriptions whose subscriber is gone and calls the others, outside the lock.
        /// </summary>
        protected virtual void InternalPublish(params object[] arguments)
        {
            List<Action<object[]>> strategies = new List<Action<object[]>>();
            lock (this.Subscriptions)
            {
                foreach (IEventSubscription subscription in this.subscriptions.ToArray())
                {
                    Action<object[]> strategy = subscription.GetExecutionStrategy();
                    if (strategy == null)
                    {
                        this.subscriptions.Remove(subscription);
                    }
                    else
                    {
                        strategies.Add(strategy);
                    }
                }
            }

            foreach (Action<object[]> strategy in strategies)
            {
                strategy(arguments);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using System;
    using System.Linq;
    using Microsoft.Practices.Composite.Events;

    /// <summary>
    /// Where a subscriber is called.
    /// </summary>
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread,
    }

    /// <summary>
    /// An event with a payload of type <typeparamref name="TPayload"/>.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference = new DelegateReference(filter ?? (payload => true), filter == null || keepSubscriberReferenceAlive);
            return this.InternalSubscribe(new EventSubscription<TPayload>(actionReference, filterReference));
        }

        public virtual void Publish(TPayload payload)
        {
            this.InternalPublish(payload);
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (this.Subscriptions)
            {
                IEventSubscription subscription = this.Subscriptions.Cast<EventSubscription<TPayload>>().FirstOrDefault(s => s.Action == subscriber);
                if (subscription != null)
                {
                    this.Subscriptions.Remove(subscription);
                }
            }
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (this.Subscriptions)
            {
                return this.Subscriptions.Cast<EventSubscription<TPayload>>().Any(s => s.Action == subscriber);
            }
        }
    }
}
