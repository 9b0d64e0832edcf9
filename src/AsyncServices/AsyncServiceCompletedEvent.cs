namespace Ralsatra.ApplicationFramework.Foundation.AsyncServices
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using System;
    using Ralsatra.ApplicationFramework.Foundation.Events;
    using Ralsatra.ApplicationFramework.Foundation.Exceptions;
    using Ralsatra.ApplicationFramework.Foundation.Resources;

    #endregion

    /// <summary>
    /// Provides the information, that an asynchron service has completed
    /// </summary>
    public class AsyncServiceCompletedArgs
    {
        #region fields

        /// <summary>
        /// Null means the service ran without error; Canceled is reported separately and may be
        /// true with or without an error.
        /// </summary>
        private readonly RalsatraException error;
        private readonly bool canceled;
        /// <summary>
        /// Subscribers match completions to their own request through this handle, since one event
        /// type is shared by every run of the service.
        /// </summary>
        private readonly ServiceHandle handle;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error">Ralsatra exception containing information about errors occurred during service running</param>
        /// <param name="canceled">true, if the corresponding service has been canceled</param>
        /// <param name="handle">the corresponding service handle</param>
        public AsyncServiceCompletedArgs(RalsatraException error, bool canceled, ServiceHandle handle)
        {
            this.error = error;
            this.canceled = canceled;
            this.handle = handle;
        }

        /// <summary>
        /// Is the corresponding service canceled?
        /// </summary>
        public bool Canceled
        {
            get
            {
                return canceled;
            }
        }

        /// <summary>
        /// Returns the ralsatra exception containing information about errors occurred during service running
        /// </summary>
        public RalsatraException Error
        {
            get
            {
                return error;
            }
        }

        /// <summary>
        /// Returns the service handle corresponding to these event arguments
        /// </summary>
        public ServiceHandle Handle
        {
            get
            {
                return handle;
            }
        }

        /// <summary>
        /// Raise an exception if necessary
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1030", Justification = "OL: Raise has no direct relation to an event. The intention is to raise an exception. Thus, the naming is acceptable.")]
        protected void RaiseExceptionIfNecessary()
        {
            // Derived args call this before handing out a result, so a failed or canceled run
            // never yields a value that looks valid.
            if (Error != null)
            {
                // An error takes precedence over cancellation, so a run that both failed and was
                // canceled reports the error, wrapped as the inner exception.
                throw new InvalidOperationException(TechnicalMessages.AsyncServiceCompletedEventArgs_InvalidOperationDueToErrorException, Error);
            }

            if (Canceled)
            {
                // Cancellation carries no inner exception; callers can tell the two cases apart
                // only by the message or by checking Canceled first.
                throw new InvalidOperationException(TechnicalMessages.AsyncServiceCompletedEventArgs_InvalidOperationDueToCancelException);
            }
        }
    }

    /// <summary>
    /// Base class for EventAggregator events of async service completed events
    /// </summary>
    /// <typeparam name="T">Type of the provided events</typeparam>
    public class AsyncServiceCompletedEvent<T> : EventAggregatorEventBase<T> where T : AsyncServiceCompletedArgs
    {
    }
}
