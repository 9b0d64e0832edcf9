// Stand-in for Enterprise Library 5 Logging ("Microsoft.Practices.EnterpriseLibrary.Logging"),
// which is not served here. It holds only the members this framework's logger adapter and log
// file formatter call, written from those callers: entries are routed for real from the writer
// through the log sources of their categories to the trace listeners.
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    using System;

    /// <summary>
    /// Names the configuration element type of a configurable class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
            this.ConfigurationType = configurationType;
        }

        public Type ConfigurationType { get; private set; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// Configuration element of a custom formatter.
    /// </summary>
    public class CustomFormatterData
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// What a rolling listener does when the archive name is already taken.
    /// </summary>
    public enum RollFileExistsBehavior
    {
        Overwrite,
        Increment,
    }

    /// <summary>
    /// Time-based rolling; this stand-in has none.
    /// </summary>
    public enum RollInterval
    {
        None,
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Filters
{
    /// <summary>
    /// Decides whether an entry is written at all.
    /// </summary>
    public interface ILogFilter
    {
        bool Filter(LogEntry log);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    /// <summary>
    /// Turns an entry into the text a listener writes.
    /// </summary>
    public abstract class LogFormatter
    {
        public abstract string Format(LogEntry log);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.PolicyInjection
{
    /// <summary>
    /// An entry that traces a method call.
    /// </summary>
    public class TraceLogEntry : LogEntry
    {
        public string TypeName { get; set; }

        public string MethodName { get; set; }

        public string ReturnValue { get; set; }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Filters;

    /// <summary>
    /// One log entry; its time stamp is the UTC time of its creation.
    /// </summary>
    public class LogEntry
    {
        public LogEntry()
        {
            this.TimeStamp = DateTime.UtcNow;
            this.Categories = new List<string>();
            this.ExtendedProperties = new Dictionary<string, object>();
        }

        public LogEntry(object message, string category, int priority, int eventId, TraceEventType severity, string title, IDictionary<string, object> properties)
            : this()
        {
            this.Message = message == null ? null : message.ToString();
            this.Categories.Add(category);
            this.Priority = priority;
            this.EventId = eventId;
            this.Severity = severity;
            this.Title = title;
            this.ExtendedProperties = properties ?? this.ExtendedProperties;
        }

        public string Message { get; set; }

        public ICollection<string> Categories { get; set; }

        public string[] CategoriesStrings
        {
            get { return this.Categories.ToArray(); }
        }

        public int Priority { get; set; }

        public int EventId { get; set; }

        public TraceEventType Severity { get; set; }

        public string LoggedSeverity
        {
            get { return this.Severity.ToString(); }
        }

        public string Title { get; set; }

        public DateTime TimeStamp { get; set; }

        public IDictionary<string, object> ExtendedProperties { get; set; }
    }

    /// <summary>
    /// A named source that hands entries to its listeners.
    /// </summary>
    public class LogSource : IDisposable
    {
        public const string NoMessagesTraceSourceName = "Empty";

        private readonly List<TraceListener> listeners;
        private readonly SourceLevels level;

        public LogSource(string name)
            : this(name, new TraceListener[0], SourceLevels.All)
        {
        }

        public LogSource(string name, IEnumerable<TraceListener> listeners, SourceLevels level)
        {
            this.Name = name;
            this.listeners = new List<TraceListener>(listeners);
            this.level = level;
        }

        public string Name { get; private set; }

        public void TraceData(TraceEventType eventType, int id, LogEntry logEntry)
        {
            if ((this.level & (SourceLevels)eventType) == 0)
            {
                return;
            }

            TraceEventCache cache = new TraceEventCache();
            foreach (TraceListener listener in this.listeners)
            {
                listener.TraceData(cache, this.Name, eventType, id, logEntry);
            }
        }

        public void Dispose()
        {
            foreach (TraceListener listener in this.listeners)
            {
                listener.Dispose();
            }
        }
    }

    /// <summary>
    /// Writes entries.
    /// </summary>
    public abstract class LogWriter : IDisposable
    {
        public abstract void Write(LogEntry log);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }

    /// <summary>
    /// Routes an entry that passes every filter to the source of each of its categories and to
    /// the all-events source; an entry whose categories have no source goes to the
    /// not-processed source.
    /// </summary>
    public class LogWriterImpl : LogWriter
    {
        private readonly ILogFilter[] filters;
        private readonly IDictionary<string, LogSource> traceSources;
        private readonly LogSource allEventsTraceSource;
        private readonly LogSource notProcessedTraceSource;
        private readonly LogSource errorsTraceSource;
        private readonly string defaultCategory;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogWriterImpl"/> class. An entry without
        /// categories is logged under the default category; tracingEnabled and
        /// logWarningsWhenNoCategoriesMatch have no effect in this stand-in.
        /// </summary>
        public LogWriterImpl(ILogFilter[] filters, IDictionary<string, LogSource> traceSources, LogSource allEventsTraceSource, LogSource notProcessedTraceSource, LogSource errorsTraceSource, string defaultCategory, bool tracingEnabled, bool logWarningsWhenNoCategoriesMatch)
        {
            this.filters = filters;
            this.traceSources = traceSources;
            this.allEventsTraceSource = allEventsTraceSource;
            this.notProcessedTraceSource = notProcessedTraceSource;
            this.errorsTraceSource = errorsTraceSource;
            this.defaultCategory = defaultCategory;
        }

        public override void Write(LogEntry log)
        {
            if (this.filters.Any(filter => !filter.Filter(log)))
            {
                return;
            }

            if (log.Categories.Count == 0)
            {
                log.Categories.Add(this.defaultCategory);
            }

            bool processed = false;
            foreach (string category in log.Categories)
            {
                LogSource source;
                if (this.traceSources.TryGetValue(category, out source))
                {
                    source.TraceData(log.Severity, log.EventId, log);
                    processed = true;
                }
            }

            this.allEventsTraceSource.TraceData(log.Severity, log.EventId, log);
            if (!processed)
            {
                this.notProcessedTraceSource.TraceData(log.Severity, log.EventId, log);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (LogSource source in this.traceSources.Values)
                {
                    source.Dispose();
                }

                this.allEventsTraceSource.Dispose();
                this.notProcessedTraceSource.Dispose();
                this.errorsTraceSource.Dispose();
            }
        }
    }
}
