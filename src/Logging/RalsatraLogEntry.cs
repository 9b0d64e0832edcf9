using System;

namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
    /// <summary>
    ///     A log entry for the Ralsatra logging libraries.
    /// </summary>
    public class RalsatraLogEntry
    {
        #region Properties

        /// <summary>
        ///     Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        ///     Gets or sets the log level.
        /// </summary>
        /// <value>The log level.</value>
        public RalsatraLogLevel Level { get; set; }

        /// <summary>
        ///     Gets or sets the log category.
        /// </summary>
        /// <value>The category.</value>
        public RalsatraLogCategory Category { get; set; }

        /// <summary>
        ///     Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get; set; }

        #endregion
    }
}
