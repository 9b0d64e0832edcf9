using System.Diagnostics;
using Microsoft.Practices.Composite.Events;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;

namespace Ralsatra.ApplicationFramework.Foundation.Events
{
    /// <summary>
    /// Specialization of an Event-Subscription that makes delegate-invocation asynchronous and executes invocation within the thread-context the <see cref="IDispatcher"/> is created in.
    /// </summary>
    /// <typeparam name="TPayload">Type of the event payload.</typeparam>
    [DebuggerDisplay("RalsatraEvent: {SubscriptionToken}")]
    internal class RalsatraDispatcherEventSubscription<TPayload> : EventSubscription<TPayload>
    {
        /// <summary>
        /// May be null, in which case handlers run synchronously on the publishing thread.
        /// </summary>
        private readonly IDispatcher dispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="RalsatraDispatcherEventSubscription&lt;TPayload&gt;" /> class.
        /// </summary>
        /// <param name="actionReference">The <see cref="IDelegateReference" /> to an <see cref="Action" />.</param>
        /// <param name="filterReference">The <see cref="IDelegateReference" /> to a filter <see cref="Predicate" />.</param>
        /// <param name="dispatcher">The dispatcher used to invoke the action.</param>
        public RalsatraDispatcherEventSubscription(IDelegateReference actionReference,
                                          IDelegateReference filterReference,
                                          IDispatcher dispatcher)
            : base(actionReference, filterReference)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Invokes the action on the dispatcher thread (if supplied), otherwise synchronously on the current thread.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="argument">The argument.</param>
        public override void InvokeAction(System.Action<TPayload> action, TPayload argument)
        {
            // On the dispatcher thread the handler runs inline, so a publish from that thread
            // returns only after its handlers finished. From any other thread the call returns
            // before the handler runs. Prism evaluates the filter before this method, on the
            // publishing thread.
            if (dispatcher == null || dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                action(argument);
                return;
            }

            dispatcher.BeginInvoke(action, argument);
        }
    }
}
