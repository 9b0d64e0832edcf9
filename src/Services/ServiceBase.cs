using Microsoft.Practices.Composite.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;

namespace Ralsatra.ApplicationFramework.Foundation.Services
{
    /// <summary>
    /// Base class of services: holds the event aggregator and the logger they work with.
    /// </summary>
    public abstract class ServiceBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceBase"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="logger">The logger.</param>
        protected ServiceBase(IEventAggregator eventAggregator, IRalsatraLoggerFacade logger)
        {
            this.EventAggregator = eventAggregator;
            this.Logger = logger;
        }

        /// <summary>
        /// Gets the event aggregator.
        /// </summary>
        protected IEventAggregator EventAggregator { get; private set; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        protected IRalsatraLoggerFacade Logger { get; private set; }
    }
}
