namespace Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Threading;

    /// <summary>
    ///     Utility to access <see cref="Dispatcher"/> from outside the layer.
    /// </summary>
    public class RalsatraCurrentDispatcher : IDispatcher
    {
        /// <summary>
        ///     The current dispatcher instance.
        /// </summary>
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="RalsatraCurrentDispatcher"/> class.
        /// </summary>
        /// <param name="currentDispatcher">The current dispatcher.</param>
        public RalsatraCurrentDispatcher(Dispatcher currentDispatcher)
        {
            // Binds to whichever dispatcher is passed, not to Dispatcher.CurrentDispatcher. A null
            // argument surfaces as NullReferenceException on first member use.
            this.dispatcher = currentDispatcher;
        }

        /// <summary>
        ///     Gets the thread the dispatcher is associated with.
        /// </summary>
        /// <value>
        ///     The thread that is associated with the dispatcher.
        /// </value>
        public System.Threading.Thread Thread
        {
            get
            {
                // Compare with Thread.CurrentThread to tell whether the caller is already on the
                // dispatcher's thread.
                return this.dispatcher.Thread;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the dispatcher has started shutting down.
        /// </summary>
        /// <value>
        ///     Indicates whether the dispatcher has started shutting down.
        /// </value>
        public bool HasShutdownStarted
        {
            get
            {
                return this.dispatcher.HasShutdownStarted;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the dispatcher has finished shutting down.
        /// </summary>
        /// <value>
        ///     Indicates whether the dispatcher has finished shutting down.
        /// </value>
        public bool HasShutdownFinished
        {
            get
            {
                return this.dispatcher.HasShutdownFinished;
            }
        }

        /// <summary>
        ///     Executes the specified delegate synchronously with the specified arguments on the
        ///     thread the Dispatcher is associated with.
        /// </summary>
        /// <param name="priority">The priority, relative to the other pending operations in the Dispatcher queue.</param>
        /// <param name="method">A delegate to invoke through the dispatcher.</param>
        /// <returns>
        ///     The return value from the delegate being invoked or null if the delegate has no return value.
        /// </returns>
        public object Invoke(DispatcherPriority priority, Delegate method)
        {
            // Blocks the caller until the delegate has run; its exceptions come back to the
            // caller. Waiting here from a thread the dispatcher thread itself waits on deadlocks.
            return this.dispatcher.Invoke(priority, method);
        }

        /// <summary>
        ///     Executes the specified delegate synchronously with the specified arguments on the
        ///     thread the Dispatcher is associated with.
        /// </summary>
        /// <param name="method">A delegate to invoke through the dispatcher.</param>
        /// <param name="args">
        ///     Arguments to pass to method. The arguments are passed the method as an array of <see cref="Delegate" />.
        /// </param>
        /// <returns>
        ///     The return value from the delegate being invoked or null if the delegate has no return value.
        /// </returns>
        public object Invoke(Delegate method, params object[] args)
        {
            // This overload runs at Send priority, ahead of queued operations.
            return this.dispatcher.Invoke(method, args);
        }

        /// <summary>
        ///     Executes the specified delegate asynchronously with the specified arguments on
        ///     the thread the Dispatcher is associated with.
        /// </summary>
        /// <param name="method">A delegate to invoke through the dispatcher.</param>
        /// <param name="args">
        ///     Arguments to pass to method. The arguments are passed the method as an array of <see cref="Delegate" />.
        /// </param>
        /// <returns>An object (<see cref="DispatcherOperation" />) that represents the queued <see cref="Delegate" />.</returns>
        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            // This overload queues at Normal priority and returns at once.
            return this.dispatcher.BeginInvoke(method, args);
        }

        /// <summary>
        ///     Executes the specified delegate asynchronously with the specified arguments on
        ///     the thread the Dispatcher is associated with.
        /// </summary>
        /// <param name="priority">The priority, relative to the other pending operations in the Dispatcher queue.</param>
        /// <param name="method">A delegate to invoke through the dispatcher.</param>
        /// <param name="args">
        ///     Arguments to pass to method. The arguments are passed the method as an array of <see cref="Delegate" />.
        /// </param>
        /// <returns>An object (<see cref="DispatcherOperation" />) that represents the queued <see cref="Delegate" />.</returns>
        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Delegate method, params object[] args)
        {
            // Dispatcher takes method before priority; passing (priority, method, args) would bind
            // to the overload that hands the whole args array over as one argument.
            return this.dispatcher.BeginInvoke(method, priority, args);
        }

        /// <summary>
        ///     Executes a nested message loop running at a given priority.
        /// </summary>
        /// <param name="dispatcherFrame">The <see cref="DispatcherFrame" /> to execute.</param>
        /// <SecurityNote> 
        /// Critical - as this accesses critical Dispatcher.PushFrame method. 
        /// TreatAsSafe - This API is safe to call as this API accepts no input from the caller. The parameter specifies modal dialog behavior internal safe varibale. 
        /// The parameter is safe to accept as no dangerous data is exposed via this paramater.
        /// <ExternalTarget>
        /// The target of the LinkDemand is the dispatcher implementation. 
        /// </ExternalTarget>
        /// </SecurityNote>
        [SuppressMessage("Microsoft.Security", "CA2122", Justification = "OL: These calls are safe and required to deal with modal dialog behavior.")]
        public void PushFrame(DispatcherFrame dispatcherFrame)
        {
            // Static call: the frame runs on the calling thread's dispatcher, not necessarily the
            // wrapped one, and returns only after dispatcherFrame.Continue turns false.
            Dispatcher.PushFrame(dispatcherFrame);
        }
    }
}
