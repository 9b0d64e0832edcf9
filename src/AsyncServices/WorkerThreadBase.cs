namespace Ralsatra.ApplicationFramework.Foundation.AsyncServices
{
    #region using directives

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using Ralsatra.ApplicationFramework.Foundation.Events;
    using Ralsatra.ApplicationFramework.Foundation.Exceptions;
    using Ralsatra.ApplicationFramework.Foundation.Logging;
    using Ralsatra.ApplicationFramework.Foundation.Resources;
    using Ralsatra.ApplicationFramework.Foundation.Utility.Settings;
    using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
    using Ralsatra.ApplicationFramework.Internationalization;
    using Microsoft.Practices.Composite.Events;

    #endregion

    /// <summary>
    /// Base class for worker threads, executing long running operations asynchronously
    /// </summary>
    /// <typeparam name="TCompletedEvent">Event used for publishing the service complete event</typeparam>
    /// <typeparam name="TCompletedEventArgs">Event argument used for provinding the information about the finished service</typeparam>
    /// <typeparam name="TProgressEvent">Event used for publishing the service progress events</typeparam>
    /// <typeparam name="TProgressEventArgs">Event argument used for providing the information about the current progress of the service</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1005", Justification = "OL: All type parameters are required to create synchronized event and event argument pairs.")]
    public abstract partial class WorkerThreadBase<TCompletedEvent, TCompletedEventArgs, TProgressEvent, TProgressEventArgs> : IWorkerThread, IDisposable
        where TCompletedEvent : AsyncServiceCompletedEvent<TCompletedEventArgs>
        where TCompletedEventArgs : AsyncServiceCompletedArgs
        where TProgressEvent : AsyncServiceProgressEvent<TProgressEventArgs>
        where TProgressEventArgs : AsyncServiceProgressArgs
    {
        #region fields

        private readonly Thread thread;
        private readonly string name;
        private readonly ServiceHandle handle;
        /// <summary>
        /// A binary semaphore guarding the stop flag; it is closed on Dispose, so Stop or
        /// ShouldStop after disposal will throw.
        /// </summary>
        private readonly Semaphore mutexStop;
        private readonly IEventAggregator eventAggregator;
        private readonly IDispatcher dispatcher;
        private readonly IRalsatraLoggerFacade logger;

        /// <summary>
        /// Only read or written while holding mutexStop, so the request set by Stop on the caller's
        /// thread becomes visible to the worker thread.
        /// </summary>
        private bool stop;
        private bool isDisposed;

        #endregion

        #region event handling

        /// <summary>
        /// Publishes the completed event
        /// </summary>
        /// <param name="args">Event arguments, which will be provided to subscribers of the appropriate events</param>
        protected void SendCompletedEvent(TCompletedEventArgs args)
        {
            // Publishing happens on the worker thread; any marshalling to subscribers is up to the
            // event subscription.
            EventAggregator.GetEvent<TCompletedEvent>().Publish(args);
        }

        /// <summary>
        /// Publishes the progess event
        /// </summary>
        /// <param name="args">Event arguments, which will be provided to subscribers of the appropriate events</param>
        protected void SendProgressEvent(TProgressEventArgs args)
        {
            EventAggregator.GetEvent<TProgressEvent>().Publish(args);
        }
        #endregion

        #region construction

        /// <summary>
        /// Constructor for worker threads not demanding specific apartment states (mainly logging and event publishing)
        /// </summary>
        /// <param name="name">Name for the thread (can be used for debugging purposes)</param>
        /// <param name="handle">The uniqueish identifier for a single service execution</param>
        /// <param name="eventAggregator">EventAggregator used for event publishing</param>
        /// <param name="dispatcher">The dispatcher which is used to dispatch receivers of events / results from service executions</param>
        protected WorkerThreadBase(string name, ServiceHandle handle, IEventAggregator eventAggregator, IDispatcher dispatcher)
            : this(name, handle, eventAggregator, dispatcher, null)
        { }

        /// <summary>
        /// Constructor for worker threads not demanding specific apartment states (mainly logging and event publishing)
        /// </summary>
        /// <param name="name">Name for the thread (can be used for debugging purposes)</param>
        /// <param name="handle">The uniqueish identifier for a single service execution</param>
        /// <param name="eventAggregator">EventAggregator used for event publishing</param>
        /// <param name="dispatcher">The dispatcher which is used to dispatch receivers of events / results from service executions</param>
        /// <param name="logger">The logger used to write log entries</param>
        protected WorkerThreadBase(string name, ServiceHandle handle, IEventAggregator eventAggregator, IDispatcher dispatcher, IRalsatraLoggerFacade logger)
        {
            this.name = name;
            this.handle = handle;
            this.eventAggregator = eventAggregator;
            this.dispatcher = dispatcher;
            this.logger = logger;

            // Initial count 1, maximum 1: one holder at a time, released in a finally block by
            // every user.
            this.mutexStop = new Semaphore(1, 1);

            // Lowest priority keeps long operations from starving the UI thread; DoWorkInternal
            // wraps DoWork so exceptions end as completion events.
            thread = new Thread(DoWorkInternal)
            {
                Name = this.name,
                Priority = ThreadPriority.Lowest
            };

            // Worker threads do not inherit the UI culture, so it is copied here for localized
            // messages built on this thread.
            thread.CurrentUICulture = GlobalApplicationSettings.UserInterfaceCultureInfo;
        }

        /// <summary>
        /// Constructor for worker threads which are demanding a specific apartment state
        /// </summary>
        /// <param name="name">Name for the thread (can be used for debugging purposes)</param>
        /// <param name="handle">The uniqueish identifier for a single service execution</param>
        /// <param name="eventAggregator">EventAggregator used for event publishing</param>
        /// <param name="dispatcher">The dispatcher which is used to dispatch receivers of events / results from service executions</param>
        /// <param name="logger">The logger used to write log entries</param>
        /// <param name="state">The apartment state of the thread (for thread local variables)</param>
        protected WorkerThreadBase(string name, ServiceHandle handle, IEventAggregator eventAggregator, IDispatcher dispatcher, IRalsatraLoggerFacade logger, ApartmentState state)
        {
            this.name = name;
            this.handle = handle;
            this.eventAggregator = eventAggregator;
            this.dispatcher = dispatcher;
            this.logger = logger;

            this.mutexStop = new Semaphore(1, 1);

            thread = new Thread(DoWorkInternal)
            {
                Name = this.name,
                Priority = ThreadPriority.Lowest
            };

            // Must be set before Start; the apartment state cannot be changed once the thread
            // runs.
            thread.SetApartmentState(state);
            thread.CurrentUICulture = GlobalApplicationSettings.UserInterfaceCultureInfo;
        }
        #endregion

        #region properties

        /// <summary>
        /// EventAggregator used for event publishing
        /// </summary>
        protected IEventAggregator EventAggregator
        {
            get
            {
                return eventAggregator;
            }
        }

        /// <summary>
        /// Service handle of the corresponding service
        /// </summary>
        protected ServiceHandle Handle
        {
            get
            {
                return handle;
            }
        }

        #endregion

        #region cleanup
        /// <summary>
        /// Implementation of the IDispose interface
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans up the managed resources
        /// </summary>
        /// <param name="disposing">Indicates whether managed objects should be cleaned up</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // The check is defensive; the constructors always create the semaphore.
                    if (mutexStop != null)
                    {
                        mutexStop.Close();
                    }
                }

                // Set even on finalizer runs so a later Dispose call does nothing.
                isDisposed = true;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~WorkerThreadBase()
        {
            // The finalizer passes false and leaves the semaphore alone, since it may already be
            // finalized.
            Dispose(disposing: false);
        }
        #endregion

        #region logging

        /// <summary>
        /// The log call that Log posts to the dispatcher.
        /// </summary>
        private delegate void LogEvent(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase messageWrapper);

        /// <summary>
        /// Asynchronous logging
        /// </summary>
        /// <param name="level">RalsatraLogLevel</param>
        /// <param name="category">RalsatraLogCategory</param>
        /// <param name="messageWrapper">Message localized with the current global culture info</param>
        protected void Log(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase messageWrapper)
        {
            // A null logger makes logging a no-op rather than an error; the two-argument-less
            // constructor passes null.
            if (logger != null)
            {
                LogEvent logEvent = DoLog;
                // Writing is posted to the dispatcher asynchronously, so the worker thread never
                // blocks on the logger and entries arrive after this returns.
                dispatcher.BeginInvoke(logEvent, new object[] { level, category, messageWrapper });
            }
        }

        private void DoLog(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase messageWrapper)
        {
            logger.Log(level, category, messageWrapper);
        }
        #endregion

        #region thread control
        /// <summary>
        /// Wrapper for the DoWork method including global exception handling
        /// </summary>
        /// <param name="data">The data</param>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "The unspecific catch block works as a global handler which wraps an exception into the exception event.")]
        private void DoWorkInternal(object data)
        {
            try
            {
                // Any exception, including the one from CheckStop, ends the thread here instead of
                // crashing the process.
                this.DoWork(data);
            }
            catch (Exception ex)
            {
                // The derived class turns the exception into completion args carrying the handle;
                // a stop requested via CheckStop therefore also arrives as an error.
                this.SendCompletedEvent(this.CreateExceptionArguments(ex));
            }
        }

        /// <summary>
        /// Inheriting classes must implement this function containing the code which will be executed in a worker thread
        /// letting it run in the background a caller thread
        /// </summary>
        /// <param name="data">An optional parameter, provided to the thread via the thread's Start method</param>
        public abstract void DoWork(object data);

        /// <summary>
        /// Inheriting classes must create an exception event arguments instance containing all necessary information
        /// which connect the exception with the async service call (for example a service handle)
        /// </summary>
        /// <param name="ex">The original exception</param>
        /// <returns>The completed event argument</returns>
        protected abstract TCompletedEventArgs CreateExceptionArguments(Exception ex);

        /// <summary>
        /// Start the thread. The service is excuted in a background thread.
        /// </summary>
        public virtual void Start()
        {
            // A Thread can be started only once, so a worker instance serves exactly one run;
            // calling either Start twice throws.
            thread.Start(null);
        }

        /// <summary>
        /// Wait for the workerthread to stop
        /// </summary>
        public virtual void Join()
        {
            // Blocks the caller until DoWork or the exception path has finished, including
            // publishing the completed event.
            thread.Join();
        }

        /// <summary>
        /// Start the thread. The service is excuted in a background thread.
        /// </summary>
        /// <param name="data">Data that shall be send to the specific service</param>
        public virtual void Start(object data)
        {
            thread.Start(data);
        }

        /// <summary>
        /// Stop the service execution, if the underlying service supports this
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "It is not a keyword in C#, only in VB (see MSDN).")]
        public virtual void Stop()
        {
            // Stop only sets a flag; the worker ends only when its DoWork calls ShouldStop or
            // CheckStop.
            mutexStop.WaitOne();

            try
            {
                stop = true;
            }
            finally
            {
                mutexStop.Release();
            }
        }

        /// <summary>
        /// Ask for request to stop
        /// </summary>
        /// <returns>true, if underlying service should stop processing</returns>
        protected bool ShouldStop()
        {
            // Called from the worker thread, possibly often; it holds the semaphore only long
            // enough to read the flag.
            mutexStop.WaitOne();

            try
            {
                return stop;
            }
            finally
            {
                mutexStop.Release();
            }
        }

        /// <summary>
        /// Check for stop request an throw exception, if necessary
        /// </summary>
        protected void CheckStop()
        {
            if (this.ShouldStop())
            {
                // Thrown without a message to unwind DoWork; DoWorkInternal catches it and reports
                // it through CreateExceptionArguments.
                throw new InvalidOperationException();
            }
        }
        #endregion
    }
}
