using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Ralsatra.ApplicationFramework.Internationalization;
using static Ralsatra.ApplicationFramework.Foundation.Resources.LogMessages;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.ApplicationFramework.Foundation.Model;

namespace Ralsatra.ApplicationFramework.Foundation.AsyncServices
{
    /// <summary>
    /// Base-implementation for <see cref="IService"/> implementations that coordinate <see cref="IWorkerThread"/> executions.
    /// </summary>
    public abstract class AsyncServiceBase : ServiceBase, IDisposable
    {
        private readonly IDispatcher dispatcher;
        /// <summary>
        /// Worker threads are keyed by ServiceHandle, using the handle's equality. Entries are
        /// added in StartThread, and nothing in this class removes them, so each handle can be
        /// started only once per instance.
        /// </summary>
        private readonly HybridDictionary threads = new HybridDictionary();
        private bool isDisposed;

        /// <summary>
        /// Is the thread busy.
        /// </summary>
        protected abstract bool IsBusy { get; }

        /// <summary>
        /// Method to create the appropriate WorkerThread derivative for the class.
        /// </summary>
        /// <param name="handle">The handle to identify the worker thread.</param>
        /// <returns>An worker thread.</returns>
        protected abstract IWorkerThread CreateWorkerThread(ServiceHandle handle);

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncServiceBase"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="dispatcher">The dispatcher.</param>
        protected AsyncServiceBase(IEventAggregator eventAggregator, IRalsatraLoggerFacade logger, IDispatcher dispatcher)
            : base(eventAggregator, logger)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        protected IDispatcher Dispatcher
        {
            get
            {
                return dispatcher;
            }
        }

        /// <summary>
        /// Start a thread.
        /// </summary>
        /// <param name="handle">The thread-handle that identifies the thread.</param>
        /// <param name="threadData">Data to be passed to thread.</param>
        /// <exception cref="ArgumentException"></exception>
        protected void StartThread(ServiceHandle handle, object threadData)
        {
            // The worker is created before the duplicate check. On a duplicate handle it is
            // disposed without being started.
            var thread = this.CreateWorkerThread(handle);
            lock (this.threads.SyncRoot)
            {
                if (this.threads.Contains(handle))
                {
                    thread.Dispose();
                    string msg = StringFormatter.Format(CultureInfo.InvariantCulture, TechnicalMessages.AsyncServiceBase_HandleAlreadyInUseArgumentException, handle.ToString());
                    throw new ArgumentException(msg, "handle");
                }
                // The handle is reserved under the lock, but Start runs outside it, so a slow
                // start does not block other callers. If Start throws, the handle stays
                // registered.
                this.threads[handle] = thread;
            }
            thread.Start(threadData);
            RalsatraMessage msgObj = new RalsatraMessage(MessageKeys.AsyncServiceBase_StartThread_Started_LogMsg, handle.Id);
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, msgObj);
        }

        /// <summary>
        /// Stops the thread.
        /// </summary>
        /// <param name="handle">The thread-handle that identifies the thread.</param>
        /// <returns>The value.</returns>
        protected bool StopThread(ServiceHandle handle)
        {
            bool retVal = false;
            // An unknown handle yields false instead of an exception. Stop only signals the
            // worker, and the entry stays registered. The lookup takes the lock StartThread
            // writes under.
            lock (this.threads.SyncRoot)
            {
                if (this.threads.Contains(handle))
                {
                    IWorkerThread thread = (IWorkerThread)this.threads[handle];
                    thread.Stop();
                    RalsatraMessage msg = new RalsatraMessage(MessageKeys.AsyncServiceBase_StopThread_Triggered_LogMsg, handle);
                    this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, msg);
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <param name="objectToBeChecked">The object to be checked.</param>
        /// <returns>The value.</returns>
        protected ValidationResults ValidateObject(ValidationBase objectToBeChecked)
        {
            ValidationResults results = objectToBeChecked.Validate();
            // Each result is logged separately, but only when Verbose is enabled for the Service
            // category. The results are returned whether or not they were logged.
            if (results.Count > 0 && this.Logger.IsLogEnabled(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service))
            {
                foreach (ValidationResult result in results)
                {
                    this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, result.LazyResolvedMessage);
                }
            }
            return results;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Exact implementation of IDisposable pattern. Necessary for class hierarchy.")]
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Exact implementation of IDisposable pattern. Necessary for class hierarchy.")]
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!this.isDisposed)
            {
                // Workers are disposed only on an explicit Dispose, never from the finalizer,
                // because they are managed objects that may already have been finalized.
                if (disposing)
                {
                    foreach (IWorkerThread thread in this.threads.Values)
                    {
                        thread.Dispose();
                    }
                }
                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Destructs an instance of the <see cref="AsyncServiceBase"/> class.
        /// </summary>
        /// <remarks>Use C# destructor syntax for finalization code. For Explicit Release of Managed resources,
        /// call Dispose() can suppress finalization with the GC.SuppressFinalize() method.</remarks>
        ~AsyncServiceBase()
        {
            // Passes false so that finalization never touches the worker threads.
            this.Dispose(false);
        }

    }
}
