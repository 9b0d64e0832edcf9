using System;
using System.Linq;
using Ralsatra.ApplicationFramework.Foundation.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.ServiceLocation;
using static Ralsatra.ApplicationFramework.Foundation.Resources.LogMessages;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Events
{
    /// <summary>
    /// A Ralsatra-specific event. Metadata can be added to the event.
    /// </summary>
    /// <typeparam name="TPayload">The payload type of the event.</typeparam>
    public class EventAggregatorEventBase<TPayload> : CompositePresentationEvent<TPayload>
    {
        /// <summary>
        /// The dispatcher and logger are looked up lazily from the service locator, so an event can
        /// be created before the container is set up. While no locator is set, both stay null,
        /// logging is skipped and handlers run synchronously.
        /// </summary>
        private IDispatcher dispatcher;
        private IRalsatraLoggerFacade logger;

        /// <summary>
        /// The result is cached once it is non-null. While it is null, the lookup is repeated on
        /// every access.
        /// </summary>
        private IDispatcher Dispatcher
        {
            get
            {
                if (this.dispatcher == null && ServiceLocator.Current != null)
                {
                    this.dispatcher = ServiceLocator.Current.GetInstance<IDispatcher>();
                }
                return this.dispatcher;
            }
        }

        private IRalsatraLoggerFacade Logger
        {
            get
            {
                if (this.logger == null && ServiceLocator.Current != null)
                {
                    this.logger = ServiceLocator.Current.GetInstance<IRalsatraLoggerFacade>();
                }
                return this.logger;
            }
        }

        /// <summary>
        /// Every subscription is an RalsatraDispatcherEventSubscription, so threadOption is never
        /// consulted and delivery always depends on the dispatcher thread.
        /// </summary>
        public override SubscriptionToken Subscribe(Action<TPayload> action,
                                                    ThreadOption threadOption,
                                                    bool keepSubscriberReferenceAlive,
                                                    Predicate<TPayload> filter)
        {
            IDelegateReference actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            IDelegateReference filterReference;
            if (filter != null)
            {
                filterReference = new DelegateReference(filter, keepSubscriberReferenceAlive);
            }
            else
            {
                // The default always-true filter is held strongly because nothing else references
                // the lambda, and a weak reference could let it be collected.
                filterReference = new DelegateReference(new Predicate<TPayload>(e => true), true);
            }

            if (this.Logger != null && LogLevelForSubscription != RalsatraLogLevel.None)
            {
                RalsatraMessage message = new RalsatraMessage(MessageKeys.EventAggregatorEventBase_Subscribe_LogMsg, GetSubscriberName(action), GetType().Name);
                Logger.Log(LogLevelForSubscription, RalsatraLogCategory.Service, message);
            }

            if (this.Logger != null)
            {
                // This check runs before the new subscription is added, so it only sees earlier
                // subscriptions of the same action. The duplicate is still subscribed; it is only
                // logged.
                if (this.Contains(action))
                {
                    RalsatraMessage message = new RalsatraMessage(MessageKeys.EventAggregatorEventBase_DuplicateSubscribe_LogMsg, GetSubscriberName(action), GetType().Name);
                    Logger.Log(LogLevelForSubscription, RalsatraLogCategory.Service, message);
                }
            }

            // The dispatcher may be null here. In that case the subscription invokes handlers
            // synchronously on the publishing thread.
            EventSubscription<TPayload> subscription = new RalsatraDispatcherEventSubscription<TPayload>(actionReference, filterReference, this.Dispatcher);
            return base.InternalSubscribe(subscription);
        }

        public override void Unsubscribe(Action<TPayload> subscriber)
        {
            if (this.Logger != null && LogLevelForSubscription != RalsatraLogLevel.None)
            {
                RalsatraMessage message = new RalsatraMessage(MessageKeys.EventAggregatorEventBase_Unsubscribe_LogMsg, GetSubscriberName(subscriber), GetType().Name);
                Logger.Log(LogLevelForSubscription, RalsatraLogCategory.Service, message);
            }

            base.Unsubscribe(subscriber);
        }

        public override void Unsubscribe(SubscriptionToken token)
        {
            if (LogLevelForSubscription != RalsatraLogLevel.None)
            {
                string subscriberName = string.Empty;
                // The subscription list is read under the same lock the base class uses for it. An
                // unknown token, or a weakly held subscriber that was collected, leaves the
                // subscriber name empty in the log entry.
                lock (Subscriptions)
                {
                    IEventSubscription subscription = Subscriptions.FirstOrDefault(evt => evt.SubscriptionToken == token);
                    Action<TPayload> action = subscription == null ? null : ((EventSubscription<TPayload>)subscription).Action;
                    if (action != null)
                    {
                        subscriberName = GetSubscriberName(action);
                    }
                }

                if (this.Logger != null)
                {
                    RalsatraMessage message = new RalsatraMessage(MessageKeys.EventAggregatorEventBase_Unsubscribe_LogMsg, subscriberName, GetType().Name);
                    Logger.Log(LogLevelForSubscription, RalsatraLogCategory.Service, message);
                }
            }

            base.Unsubscribe(token);
        }
        public override void Publish(TPayload payload)
        {
            if (LogLevelForPublication != RalsatraLogLevel.None)
            {
                // Logging from another thread is queued on the dispatcher, so publishing does not
                // wait for the log call.
                if (Dispatcher == null || Dispatcher.Thread == System.Threading.Thread.CurrentThread)
                {
                    this.LogPublish();
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(this.LogPublish));
                }
            }

            base.Publish(payload);
        }

        /// <summary>
        /// Names the subscriber of a handler by its target's type. A static handler has no target
        /// and is named by its declaring type.
        /// </summary>
        private static string GetSubscriberName(Delegate handler)
        {
            return (handler.Target?.GetType() ?? handler.Method.DeclaringType).FullName;
        }

        private void LogPublish()
        {
            if (Logger != null)
            {
                RalsatraMessage message = new RalsatraMessage(MessageKeys.EventAggregatorEventBase_Publish_LogMsg, GetType().Name);
                Logger.Log(LogLevelForPublication, RalsatraLogCategory.Service, message);
            }
        }

        /// <summary>
        /// Gets the minimum log level that must be currently active on the <see cref="RalsatraLogCategory.Service"/> category in order to log subscription data.
        /// </summary>
        protected virtual RalsatraLogLevel LogLevelForSubscription
        {
            get
            {
                // Verbose by default. An override returning RalsatraLogLevel.None switches off
                // subscribe and unsubscribe logging for that event.
                return RalsatraLogLevel.Verbose;
            }
        }

        /// <summary>
        /// Gets the minimum log level that must be currently active on the <see cref="RalsatraLogCategory.Service"/> category in order to log publication data.
        /// </summary>
        protected virtual RalsatraLogLevel LogLevelForPublication
        {
            get
            {
                // Verbose by default. An override returning RalsatraLogLevel.None switches off
                // publish logging.
                return RalsatraLogLevel.Verbose;
            }
        }
    }
}
