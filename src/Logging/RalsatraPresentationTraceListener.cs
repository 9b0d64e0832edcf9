using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using static Ralsatra.ApplicationFramework.Foundation.Resources.LogMessages;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
    /// <summary>
    ///     Implementation of a trace listener that traces windows presentation framework issues such as
    ///     XAML binding problems to the Ralsatra log.
    /// </summary>
    public class RalsatraPresentationTraceListener : TraceListener
    {
        #region Constructor & Destructor

        /// <summary>
        ///     Constructs a new trace listener instance.
        /// </summary>
        /// <param name="logger">The used logger.</param>
        public RalsatraPresentationTraceListener(IRalsatraLoggerFacade logger)
        {
            // The logger must not be null, because every trace and write call dereferences it.
            this.logger = logger;
        }

        #endregion

        #region Overrides

        /// <summary>
        ///     Traces an event.
        /// </summary>
        /// <param name="eventCache">A reference to the <see cref="T:System.Diagnostics.TraceEventCache" />.</param>
        /// <param name="source">The source name.</param>
        /// <param name="eventType">The <see cref="T:System.Diagnostics.TraceEventType" />.</param>
        /// <param name="id">The ID of the event.</param>
        [ComVisible(false)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            // This forwards with empty text and null arguments, so the entry goes through the same
            // filter and level mapping as the other overloads.
            TraceEvent(eventCache, source, eventType, id, string.Empty, null);
        }

        /// <summary>
        ///     Traces an event.
        /// </summary>
        /// <param name="eventCache">A reference to the <see cref="T:System.Diagnostics.TraceEventCache" />.</param>
        /// <param name="source">The source name.</param>
        /// <param name="eventType">The <see cref="T:System.Diagnostics.TraceEventType" />.</param>
        /// <param name="id">The ID of the event.</param>
        /// <param name="message">The message.</param>
        [ComVisible(false)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Null arguments make the message pass verbatim, so braces in it are never treated as
            // format placeholders.
            TraceEvent(eventCache, source, eventType, id, message, null);
        }

        /// <summary>
        ///     Traces an event.
        /// </summary>
        /// <param name="eventCache">A reference to the <see cref="T:System.Diagnostics.TraceEventCache" />.</param>
        /// <param name="source">The source name.</param>
        /// <param name="eventType">The <see cref="T:System.Diagnostics.TraceEventType" />.</param>
        /// <param name="id">The ID of the event.</param>
        /// <param name="format">The format for the message that is traced (string).</param>
        /// <param name="args">
        ///     The arguments to be used in the format for the message.
        ///     If this is empty, then the message will be interpreted as a non-formatted string.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA1806:Instance not used", Justification = "SJ: It is used for debug purpose. However, deliverable is compiled in release mode.")]
        [ComVisible(false)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Without a Filter, every event is forwarded. Otherwise the Filter decides, using the
            // raw format and arguments.
            if ((this.Filter == null) || this.Filter.ShouldTrace(eventCache, source, eventType, id, format, args, null, null))
            {
                string traceMessage;
                // Null or empty arguments skip formatting, so the text is taken as it is.
                if (args != null && args.Length > 0)
                {
                    traceMessage = StringFormatter.Format(CultureInfo.InvariantCulture, format, args);
                }
                else
                {
                    traceMessage = format;
                }

                // Event types not listed below, such as Start, Stop or Transfer, keep the
                // Information level.
                RalsatraLogCategory category = RalsatraLogCategory.WpfTrace;
                RalsatraLogLevel logLevel = RalsatraLogLevel.Information;
                switch (eventType)
                {
                    case TraceEventType.Critical:
                        logLevel = RalsatraLogLevel.Critical;
                        break;
                    case TraceEventType.Error:
                        logLevel = RalsatraLogLevel.Error;
                        break;
                    case TraceEventType.Warning:
                        logLevel = RalsatraLogLevel.Warning;
                        break;
                    case TraceEventType.Information:
                        logLevel = RalsatraLogLevel.Information;
                        break;
                    case TraceEventType.Verbose:
                        logLevel = RalsatraLogLevel.Verbose;
                        break;
                }

                // Set to false only for messages that are dropped entirely.
                bool log = true;
                // Matching is an ordinal prefix check. Binding-source messages are still logged,
                // only demoted to Verbose, while governing-element messages are discarded.
                if (traceMessage.StartsWith("Cannot find source for binding with reference", System.StringComparison.Ordinal))
                {
                    // These messages are not helpful since the GUI needs no binding while displaying and are annoying for
                    // SequencePrep.
                    logLevel = RalsatraLogLevel.Verbose;
                }
                else if (traceMessage.StartsWith("Cannot find governing FrameworkElement", System.StringComparison.Ordinal))
                {
                    // These messages are not helpful since they generate too much overhead generally slowing down the application.
                    log = false;
                }

                if (log)
                {
                    // The trace text is passed as the single argument of the listener's message
                    // resource, so the final wording comes from that resource.
                    RalsatraMessage message = new RalsatraMessage(MessageKeys.PresentationTraceListener_Format, new object[] { traceMessage });
                    this.logger.Log(logLevel, category, message);
                }
            }
        }

        /// <summary>
        ///     Writes the value of <see cref="P:System.Diagnostics.EventTypeFilter.EventType" /> to the listener you create when
        ///     you implement the <see cref="T:System.Diagnostics.TraceListener" /> class, and includes an indentation level and
        ///     information about the trace event.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void Write(string message)
        {
            // Raw writes bypass the Filter and the level mapping and are always logged as Error in
            // the WpfTrace category.
            RalsatraMessage m = new RalsatraMessage(MessageKeys.PresentationTraceListener_Format, new object[] { message });
            this.logger.Log(RalsatraLogLevel.Error, RalsatraLogCategory.WpfTrace, m);
        }

        /// <summary>
        ///     Writes the value of <see cref="P:System.Diagnostics.EventTypeFilter.EventType" /> to the listener you create when
        ///     you implement the <see cref="T:System.Diagnostics.TraceListener" /> class, followed by a line terminator.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void WriteLine(string message)
        {
            // No line terminator is added, so WriteLine produces the same entry as Write.
            RalsatraMessage m = new RalsatraMessage(MessageKeys.PresentationTraceListener_Format, new object[] { message });
            this.logger.Log(RalsatraLogLevel.Error, RalsatraLogCategory.WpfTrace, m);
        }

        #endregion

        private readonly IRalsatraLoggerFacade logger;
    }
}
