namespace Ralsatra.ApplicationFramework.Foundation.AsyncServices
{
    #region Using Directives

    using System.Diagnostics.CodeAnalysis;
    using Ralsatra.ApplicationFramework.Foundation.Events;
    using Ralsatra.ApplicationFramework.Foundation.Logging;

    #endregion

    /// <summary>
    /// Provides information about the progess of an async service
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711", Justification = "OL: It is intended to end this base class for async services event args with the EventArgs suffix.")]
    public class AsyncServiceProgressArgs
    {
        #region fields

        /// <summary>
        /// The range 0 to 100 is not checked here; subscribers receive whatever value the worker
        /// passes.
        /// </summary>
        private readonly int progressPercentage;
        /// <summary>
        /// Carries the run's handle so subscribers can filter progress from concurrent runs of the
        /// same service.
        /// </summary>
        private readonly ServiceHandle handle;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="progressPercentage">Percentage between 0 and 100, stating the progress of the running service</param>
        /// <param name="handle">The service handle of the running service</param>
        public AsyncServiceProgressArgs(int progressPercentage, ServiceHandle handle)
        {
            this.handle = handle;
            this.progressPercentage = progressPercentage;
        }

        /// <summary>
        /// Description int percent, stating the progress in completing the service
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
        }

        /// <summary>
        /// Returns the service handle of the corresponding service
        /// </summary>
        public ServiceHandle Handle
        {
            get
            {
                return handle;
            }
        }
    }

    /// <summary>
    /// Base class for progress events implemented using EventAggregator
    /// </summary>
    /// <typeparam name="T">Type of the provided events</typeparam>
    public class AsyncServiceProgressEvent<T> : EventAggregatorEventBase<T> where T : AsyncServiceProgressArgs
    {
        /// <summary>
        /// Provides the log level for this progress event - usually set to none, becaue this events can occur too often
        /// </summary>
        protected override RalsatraLogLevel LogLevelForPublication
        {
            get
            {
                // Progress can be published many times per run, so publication is not logged;
                // overriding this would flood the log.
                return RalsatraLogLevel.None;
            }
        }
    }
}
