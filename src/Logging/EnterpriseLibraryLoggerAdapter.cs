namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using Microsoft.Practices.Composite.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Logging;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Filters;
    using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
    using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
    using Ralsatra.ApplicationFramework.Foundation.Exceptions;
    using Ralsatra.ApplicationFramework.Foundation.Utility.Settings;
    using Ralsatra.ApplicationFramework.Internationalization;
    using Category = Microsoft.Practices.Composite.Logging.Category;
    using Priority = Microsoft.Practices.Composite.Logging.Priority;

    /// <summary>
    /// This class supports logging through multiple configurable log files.
    /// </summary>
    public class EnterpriseLibraryLoggerAdapter : ILoggerFacade, IRalsatraLoggerFacade, IDisposable
    {
        /// <summary>
        /// Rolled files get a timestamp in this pattern; a clash within the same second is handled
        /// by RollFileExistsBehavior.Increment when the listeners are created.
        /// </summary>
        private const string RollingFileNameDateFormat = "yyyyMMdd_HHmmss";
        /// <summary>
        /// This name is used twice and both uses must match. It names the all-events log source,
        /// and it is the key under which the error listener stores its level in
        /// UpdateLogFileListeners.
        /// </summary>
        private const string AllEventsListenerName = "All Events";
        /// <summary>
        /// Log file name pattern of prefix, a dash and the destination enum name. For prefix "App"
        /// and destination Error it gives "App-Error.log".
        /// </summary>
        private const string LogFileNameFormat = "{0}-{1}.log";

        // observer registry for log sinks.
        private readonly Dictionary<ILogSink, HashSet<RalsatraLogLevel>> logLevelProviders;

        /// <summary>
        /// This is kept in step with logLevelProviders: both are added and removed together.
        /// IsLogEnabled4LogSink indexes both, so a sink present in only one of them would throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ILogSink, HashSet<RalsatraLogCategory>> logCategoryProviders;

        private LogWriter writer;

        private string logDirectory;
        private string logFileNamePrefix;

        private int maxLogFileSizeInMBytes;
        private int maxNoOfLogFiles;

        private string currentUserName;

        #region Log file listeners

        /// <summary>
        /// Holds one rolling file listener per RalsatraLogDestination value. The properties and
        /// UpdateLogFileListeners index it by every destination, so no destination may be left out.
        /// </summary>
        private Dictionary<RalsatraLogDestination, RalsatraRollingFlatFileTraceListener> logFileListener;
        /// <summary>
        /// Holds per-destination settings. The Main destination never gets an entry from
        /// CreateDefaultConfiguration, so code that reads this dictionary for every destination has
        /// to skip Main.
        /// </summary>
        private Dictionary<RalsatraLogDestination, LogSetting> logSettings;

        #endregion

        #region Trace listeners

        /// <summary>
        /// Maps each category to the file listeners its log source writes to. A category can write
        /// to the main file and to its own file.
        /// </summary>
        private Dictionary<RalsatraLogCategory, System.Collections.Generic.List<TraceListener>> traceListeners;
        /// <summary>
        /// For each category, the most verbose level that any text file accepts. It is a cheap
        /// pre-check before an entry is built. It goes stale after settings change until
        /// UpdateLogSettings rebuilds it.
        /// </summary>
        private Dictionary<RalsatraLogCategory, RalsatraLogLevel> mapOfLowestLevels;
        
        /// <summary>
        /// This list holds only the Error destination listener. It is wired to the all-events
        /// source, so every written entry reaches the error file, subject to that listener's level.
        /// </summary>
        private List<TraceListener> errorTraceListener;
        
        #endregion

        #region Enterprise library specific data members.

        private LogSource allEventsLogSource;
        private IDictionary<string, LogSource> traceSources;

        /// <summary>
        /// The Audit trail (IVD) file's formatter, kept so CurrentUserName can be pushed into it
        /// after construction.
        /// </summary>
        private LogFileFormatter iVDFormatter;
        private bool isDisposed;

        #endregion

        #region Construction and initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="EnterpriseLibraryLoggerAdapter"/> class.
        /// </summary>
        public EnterpriseLibraryLoggerAdapter()
        {
            // The sink registries are created before configuration is built so that LogString and
            // IsLogEnabled never meet null dictionaries.
            this.logLevelProviders = new Dictionary<ILogSink, HashSet<RalsatraLogLevel>>();
            this.logCategoryProviders = new Dictionary<ILogSink, HashSet<RalsatraLogCategory>>();
            this.currentUserName = string.Empty;
            // The order matters. Default settings must exist before BuildLogConfiguration reads
            // them. BuildLogSettings must run before CreateLogFiles, which uses the directory,
            // prefix, size and file count read there.
            this.CreateDefaultConfiguration();
            this.BuildLogSettings();
            this.BuildLogConfiguration();
        }

        /// <summary>
        /// Shutdowns all log file listeners and trace event listeners.
        /// </summary>
        public void Shutdown()
        {
            // Only the file listeners are shut down here. Dispose does not touch them, so both
            // calls are needed for a full teardown.
            if (this.logFileListener != null)
            {
                foreach (RalsatraRollingFlatFileTraceListener l in this.logFileListener.Values)
                {
                    l.Shutdown();
                }
            }

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Enterprise Library log writer.
        /// </summary>
        public LogWriter Writer
        {
            get { return this.writer; }
        }

        /// <summary>
        /// Gets or sets the maximum size of log files in MBytes.
        /// </summary>
        /// <value>The maximum size of log files in MBytes.</value>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "MBytes", Justification = "XY: Name is correct.")]
        public int MaxLogFileSizeInMBytes
        {
            get
            {
                return this.maxLogFileSizeInMBytes;
            }

            set
            {
                this.maxLogFileSizeInMBytes = value;
                // The change applies at once to every existing file listener, the IVD file
                // included.
                foreach (RalsatraRollingFlatFileTraceListener l in this.logFileListener.Values)
                {
                    l.RollSizeMB = this.maxLogFileSizeInMBytes;
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of log files to keep.
        /// </summary>
        /// <value>The maximum number of log files to keep.</value>
        public int MaxNoOfLogFiles
        {
            get
            {
                return this.maxNoOfLogFiles;
            }

            set
            {
                this.maxNoOfLogFiles = value;
                // This indexes the listener of every destination, so each enum value must have a
                // listener.
                foreach (RalsatraLogDestination destination in Enum.GetValues(typeof(RalsatraLogDestination)))
                {
                    RalsatraRollingFlatFileTraceListener listener = this.logFileListener[destination];
                    // The audit trail (IVD) file keeps 0, matching CreateLogFiles. The configured
                    // count never applies to it.
                    if (destination != RalsatraLogDestination.IVD)
                    {
                        listener.MaxRollFiles = this.maxNoOfLogFiles;
                    }
                    else
                    {
                        // no cleanup needed
                        listener.MaxRollFiles = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current name the user.
        /// </summary>
        public string CurrentUserName
        {
            get
            {
                // The user name lives only in the IVD formatter. Other log files do not include
                // it.
                return this.iVDFormatter.CurrentUserName;
            }

            set
            {
                this.iVDFormatter.CurrentUserName = value;
            }
        }

        #endregion

        #region Logging Methods

        /// <summary>
        /// Writes the log message.
        /// Method is called by the <see cref="Microsoft.Practices.Composite.Logging.LoggingAdapter"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="category">The category.</param>
        /// <param name="priority">The priority.</param>
        public void Log(string message, Category category, Priority priority)
        {
            // Any Prism category not handled below is logged as Verbose.
            var eventTypeCategory = RalsatraLogLevel.Verbose;
            // Prism messages carry no category of their own, so all of them are logged under
            // ApplicationFramework.
            RalsatraLogCategory ralsatraCategory = RalsatraLogCategory.ApplicationFramework;
            switch (category)
            {
                case Category.Debug:
                    eventTypeCategory = RalsatraLogLevel.Verbose;
                    break;
                
                case Category.Exception:
                    eventTypeCategory = RalsatraLogLevel.Error;
                    break;
                
                case Category.Info:
                    eventTypeCategory = RalsatraLogLevel.Information;
                    break;
                
                case Category.Warn:
                    eventTypeCategory = RalsatraLogLevel.Warning;
                    break;
            }

            //At this point no category information currently set, only log level.
            this.LogString(eventTypeCategory, ralsatraCategory, message);
        }

        /// <summary>
        /// Logs the message.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="category">The category.</param>
        /// <param name="messageWrapper">Message including formatting information.</param>
        public void Log(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase messageWrapper)
        {
            // This is checked before the message is formatted, so a message nobody will log costs
            // no string building.
            if (this.IsLogEnabled(level, category))
            {
                string message = messageWrapper.ToString(CultureInfo.InvariantCulture);
                this.LogString(level, category, message);
            }
        }

        /// <summary>
        /// Logs the message with the specified level and category.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="category">The category.</param>
        /// <param name="logMessage">The log message.</param>
        private void LogString(RalsatraLogLevel level, RalsatraLogCategory category, string logMessage)
        {
            // This gate covers only the text files. Sinks are checked separately below, so a
            // message filtered out of the files can still reach a sink.
            if (this.IsLogEnabled4TextLog(level, category))
            {
                TraceEventType eventType = TraceEventType.Verbose;
                // RalsatraLogLevel.None maps to nothing here, but the gate above has already
                // rejected it.
                switch (level)
                {
                    case RalsatraLogLevel.Critical:
                        eventType = TraceEventType.Critical;
                        break;
                    case RalsatraLogLevel.Error:
                        eventType = TraceEventType.Error;
                        break;                        
                    case RalsatraLogLevel.Warning:
                        eventType = TraceEventType.Warning;
                        break;                        
                    case RalsatraLogLevel.Information:
                        eventType = TraceEventType.Information;
                        break;                        
                    case RalsatraLogLevel.Verbose:
                        eventType = TraceEventType.Verbose;
                        break;
                }

                // The category name must equal a key in traceSources (category.ToString()) for the
                // entry to reach that category's listeners. The priority carries the numeric
                // level.
                this.writer.Write(new LogEntry(logMessage, category.ToString(), (int)level, 0, eventType, string.Empty, null));
            }

            // One RalsatraLogEntry instance is shared by all matching sinks. Its Timestamp is local
            // time taken once, before the sinks are called.
            if (this.logLevelProviders.Count > 0)
            {
                // log to sinks as well.
                var logEntry = new RalsatraLogEntry
                {
                    Category = category,
                    Level = level,
                    Message = logMessage,
                    Timestamp = DateTime.Now
                };

                // The dictionary is enumerated directly. Registering or unregistering a sink from
                // inside LogMessage would make the enumeration throw InvalidOperationException.
                foreach (var logSink in this.logLevelProviders.Keys)
                {
                    // finally check all individual log sinks
                    if (this.IsLogEnabled4LogSink(logSink, level, category))
                    {
                        // It's time to log...
                        logSink.LogMessage(logEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the given log level is enabled for the given log category.
        /// </summary>
        /// <param name="level">The log level.</param>        
        /// <param name="category">The category.</param>
        /// <returns><c>true</c> if the given log level is enabled for the given log category; otherwise <c>false</c>.</returns>
        public bool IsLogEnabled(RalsatraLogLevel level, RalsatraLogCategory category)
        {
            // The result is true if either the text files or at least one sink would take the
            // message.
            return this.IsLogEnabled4TextLog(level, category) || this.IsLogEnabled4LogSinks(level, category);
        }

        /// <summary>
        /// Logs the specified exception with default output mode.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="ex">The exception.</param>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "We need to handle all exceptions here.")]
        public void Log(RalsatraLogCategory category, Exception ex)
        {
            this.Log(category, ex, ExceptionOutputModes.MessageTextAndClassNameAndHeaderAndStackTrace);
        }

        /// <summary>
        /// Logs the specified exception.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="ex">The exception.</param>
        /// <param name="exceptionOutputModes">Specifies how exception parts will contribute to logged output</param>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "We need to handle all exceptions here.")]
        public void Log(RalsatraLogCategory category, Exception ex, ExceptionOutputModes exceptionOutputModes)
        {
            // Exceptions are always logged at Error level. Whether they are written still depends
            // on the category's thresholds and the sinks.
            string message = RalsatraException.ToString(CultureInfo.InvariantCulture, ex, exceptionOutputModes);
            this.LogString(RalsatraLogLevel.Error, category, message);
        }

        /// <summary>
        /// Registers a log sink.
        /// </summary>
        /// <param name="sink">Sink to register.</param>
        /// <param name="levelList">The list of log levels that are supported by the sink.</param>
        /// <param name="categoryList">The list of log categories that are supported by the sink.</param>
        public void RegisterLogSink(ILogSink sink, List<RalsatraLogLevel> levelList, List<RalsatraLogCategory> categoryList)
        {
            // A sink that is already registered is ignored. Its first level and category lists
            // stay in force. To change them, unregister the sink and register it again.
            if (!this.logLevelProviders.ContainsKey(sink))
            {
                HashSet<RalsatraLogLevel> levels = new HashSet<RalsatraLogLevel>();
                // A null levelList or categoryList throws here. Duplicate entries collapse in the
                // HashSet.
                foreach (var level in levelList)
                {
                    levels.Add(level);
                }

                // The level set is added before the category lists are read. If categoryList is
                // null, the exception leaves the sink in logLevelProviders only.
                this.logLevelProviders.Add(sink, levels);

                var categories = new HashSet<RalsatraLogCategory>();
                foreach (var category in categoryList)
                {
                    categories.Add(category);
                }

                this.logCategoryProviders.Add(sink, categories);
            }
        }

        /// <summary>
        /// Unregisters a log sink.
        /// </summary>
        /// <param name="sink">Sink to unregister.</param>
        public void UnregisterLogSink(ILogSink sink)
        {
            // Unregistering a sink that is not registered does nothing.
            if (this.logLevelProviders.ContainsKey(sink))
            {
                this.logLevelProviders.Remove(sink);
                this.logCategoryProviders.Remove(sink);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDisposable Pattern

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless.
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // Free managed resources
                    if (this.writer != null)
                    {
                        // Each reference is set to null after disposal so that a second pass
                        // through this method skips it.
                        this.writer.Dispose();
                        this.writer = null;
                    }

                    if (this.allEventsLogSource != null)
                    {
                        this.allEventsLogSource.Dispose();
                        this.allEventsLogSource = null;
                    }

                    if (this.traceSources != null)
                    {
                        foreach (LogSource logSource in this.traceSources.Values)
                        {
                            logSource.Dispose();
                        }

                        this.traceSources.Clear();
                    }
                }

                // Free native resources
                this.isDisposed = true;
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="T:Ralsatra.ApplicationFramework.Foundation.Logging.EnterpriseLibraryLoggerAdapter"/> class.
        /// </summary>
        ~EnterpriseLibraryLoggerAdapter()
        {
            // The finalizer path only sets the disposed flag. Managed objects are not touched from
            // the finalizer.
            this.Dispose(false);
        }

        #endregion

        #region Private utility methods

        /// <summary>
        /// Create default configuration.
        /// </summary>
        private void CreateDefaultConfiguration()
        {
            // This must run before anything reads logSettings: SetLogSetting adds to this
            // dictionary.
            this.logSettings = new Dictionary<RalsatraLogDestination, LogSetting>();

            foreach (RalsatraLogDestination destination in Enum.GetValues(typeof(RalsatraLogDestination)))
            {
                switch (destination)
                {
                    // The SetLogSetting arguments are enabled, mainLogEnabled, level, mainLogLevel
                    // and hardwareLevel, in that order.
                    case RalsatraLogDestination.IVD:
                        // Audit trail enabled, main log file as well. All events on information level.
                        this.SetLogSetting(destination, true, true, RalsatraLogLevel.Information, RalsatraLogLevel.Information, RalsatraLogLevel.Information);
                        break;

                    case RalsatraLogDestination.Error:
                        // Error log enabled. All events only on error level.
                        this.SetLogSetting(destination, true, false, RalsatraLogLevel.Error, RalsatraLogLevel.Error, RalsatraLogLevel.Information);
                        break;

                    case RalsatraLogDestination.Hardware:
                        // Hardware log enabled. All events on information level.
                        this.SetLogSetting(destination, true, true, RalsatraLogLevel.Information, RalsatraLogLevel.Information, RalsatraLogLevel.Information);
                        break;

                    // Main gets no LogSetting entry at all. Its filtering is built from the other
                    // destinations' MainLogEnabled and MainLogLevel values.
                    case RalsatraLogDestination.Main:
                        // no changes; will be the default.
                        break;

                    default:
                        // Own log file disabled, output to main log on information level; default values
                        this.SetLogSetting(destination, false, true, RalsatraLogLevel.Information, RalsatraLogLevel.Information, RalsatraLogLevel.Information);
                        break;
                }
            }
        }

        private void BuildLogSettings()
        {
            // The values come from global settings read once at construction. Later changes go
            // through the MaxLogFileSizeInMBytes and MaxNoOfLogFiles properties.
            this.logDirectory = GlobalApplicationSettings.LogDirectoryPath;
            this.logFileNamePrefix = GlobalApplicationSettings.LogFileNamePrefix;
            this.maxLogFileSizeInMBytes = GlobalApplicationSettings.MaxLogFileSizeInMB;
            this.maxNoOfLogFiles = GlobalApplicationSettings.MaxNoOfLogFiles;
        }

        /// <summary>
        /// The steps depend on each other. Listeners must exist before they get levels and before
        /// trace listener lists reference them. Trace listener lists must exist before log sources
        /// wrap them. The levels map reads logSettings.
        /// </summary>
        private void BuildLogConfiguration()
        {
            // Create log files (for each log destination).
            this.CreateLogFiles();
            
            // update log file settings.
            this.UpdateLogFileListeners();

            // Create the trace listeners (one per category)
            this.CreateTraceListeners();

            // Create log sources (one per category) based on trace listeners:
            this.CreateLogSources();
                        
            // build map of lowest log levels:
            this.BuildMapOfLowestLevels();

            // Create the log writer
            LogSource nonExisitingTraceSource = new LogSource(LogSource.NoMessagesTraceSourceName);            
            // The comment on this line explains why the filter list stays empty: EntLib would
            // otherwise use a category filter.
            ILogFilter[] emptyFilterList = new ILogFilter[] { }; // We must provide an empty filter list; otherwise EntLib uses a category filter.
                        
            // The last-chance and error sources are the listener-less source created above, so
            // entries that go there are not written anywhere. Category "Other" is the default
            // category.
            this.writer = new LogWriterImpl(
                                emptyFilterList, 
                                this.traceSources, 
                                this.allEventsLogSource,
                                nonExisitingTraceSource, 
                                nonExisitingTraceSource, 
                                RalsatraLogCategory.Other.ToString(), 
                                true,
                                true);
        }

        /// <summary>
        /// Create the log sources.
        /// </summary>
        private void CreateLogSources()
        {
            // Sources are keyed by the category name, which is the same string LogString passes as
            // the entry's category.
            this.traceSources = new Dictionary<string, LogSource>();

            foreach (RalsatraLogCategory category in Enum.GetValues(typeof(RalsatraLogCategory)))
            {
                // SourceLevels.All lets every event through the source. The level filtering
                // happens in mapOfLowestLevels and in each listener's LogLevelsPerCategory.
                var traceSource = new LogSource(
                                        category.ToString(), 
                                        this.traceListeners[category], 
                                        SourceLevels.All);
                this.traceSources.Add(traceSource.Name, traceSource);
            }

            // Every entry also goes to the all-events source, which feeds only the error file.
            this.allEventsLogSource = new LogSource(AllEventsListenerName, this.errorTraceListener, SourceLevels.All);
        }

        /// <summary>
        /// Builds the map of lowest log levels.
        /// </summary>
        private void BuildMapOfLowestLevels()
        {
            // The map is rebuilt from scratch, so repeated calls from UpdateLogSettings replace
            // every old threshold.
            this.mapOfLowestLevels = new Dictionary<RalsatraLogCategory, RalsatraLogLevel>();
            foreach (RalsatraLogCategory category in Enum.GetValues(typeof(RalsatraLogCategory)))
            {
                this.mapOfLowestLevels.Add(category, GetLevelForCategory(category));
            }
        }

        /// <summary>
        /// Create the log files.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "QR: The fixed format rules are acceptable here. They are not meant for localization.")]
        private void CreateLogFiles()
        {
            // A fresh dictionary is created, so calling this method again would replace the
            // listeners the trace sources hold.
            this.logFileListener = new Dictionary<RalsatraLogDestination, RalsatraRollingFlatFileTraceListener>();

            // Create one listener per log file
            foreach (RalsatraLogDestination destination in Enum.GetValues(typeof(RalsatraLogDestination)))
            {
                // create formatter
                NameValueCollection formatterProperties = new NameValueCollection();
                LogFileFormatter formatter = new LogFileFormatter(formatterProperties);

                // The configured file count applies to every destination except IVD.
                int maxFiles = this.maxNoOfLogFiles;
                if (destination == RalsatraLogDestination.IVD)
                {
                    // Only the IVD formatter adds the current user name to its lines.
                    this.iVDFormatter = formatter;
                    this.iVDFormatter.IncludeCurrentUserName = true;
                    maxFiles = 0; // no cleanup needed
                }

                string destinationFileName = StringFormatter.Format(
                                                    CultureInfo.InvariantCulture, 
                                                    LogFileNameFormat, 
                                                    this.logFileNamePrefix, 
                                                    destination.ToString());
                // Files go to logDirectory. A new file starts when the size reaches
                // maxLogFileSizeInMBytes. There is no time-based rolling.
                RalsatraRollingFlatFileTraceListener listener = new RalsatraRollingFlatFileTraceListener(
                                                                        Path.Combine(this.logDirectory, destinationFileName), 
                                                                        string.Empty, 
                                                                        string.Empty, 
                                                                        formatter, 
                                                                        this.maxLogFileSizeInMBytes, 
                                                                        maxFiles, 
                                                                        RollingFileNameDateFormat, 
                                                                        RollFileExistsBehavior.Increment, 
                                                                        RollInterval.None);

                this.logFileListener.Add(destination, listener);                
            }
        }

        /// <summary>
        /// Create trace listeners.
        /// In Enterprise Library Logging a following modell is used: All log messages are handled by a common add on area. Add-ons 
        /// are the so called log sinks and the listeners. A log sink is a log consumer; several log sinks can be registered and all of
        /// them receive the log messages. The log sinks are in this library only used for UI log messages (audit trail).
        /// A collection of listeners represent the different log file in the following mapping: One listener is a log file which can be 
        /// configured with numerous parameters (root destination, file name, log roll behavior, log level on output, etc. )
        /// What is no actually logged is controlled by trace sources. For each log category is a trace source defined with specific 
        /// output targets (i.e. listeners). 
        /// In the log writer is defined, which log categories are to be logged - this is the first filter. 
        /// In the log source is defined, which log levels trigger a specific log category, e.g. hardware logger is only addres with warning level.
        /// </summary>
        private void CreateTraceListeners()
        {
            // Every category must get an entry here, because CreateLogSources indexes this
            // dictionary for all enum values.
            this.traceListeners = new Dictionary<RalsatraLogCategory, System.Collections.Generic.List<TraceListener>>();

            // create one listener per category:
            foreach (RalsatraLogCategory category in Enum.GetValues(typeof(RalsatraLogCategory)))
            {
                List<TraceListener> listeners = new List<TraceListener>();

                switch (category)
                {
                    // Hardware communication goes to the hardware file only, not to the main file.
                    case RalsatraLogCategory.HardwareCommunication:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Hardware]);
                        break;

                    // The audit trail category goes to the main file and to the audit trail (IVD) file.
                    case RalsatraLogCategory.AuditTrail:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.IVD]);
                        break;

                    case RalsatraLogCategory.Other:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Other]);
                        break;

                    case RalsatraLogCategory.Persistence:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Persistence]);
                        break;

                    case RalsatraLogCategory.Service:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Service]);
                        break;

                    case RalsatraLogCategory.User:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.User]);
                        break;

                    case RalsatraLogCategory.Presentation:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Presentation]);
                        break;

                    case RalsatraLogCategory.WpfTrace:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.WpfTrace]);
                        break;

                    case RalsatraLogCategory.ApplicationFramework:
                        listeners.Add(this.logFileListener[RalsatraLogDestination.Main]);
                        listeners.Add(this.logFileListener[RalsatraLogDestination.ApplicationFramework]);
                        break;
                }

                // A category missing from the switch gets an empty list, so its source writes only
                // through the all-events path.
                traceListeners.Add(category, listeners);
            }

            // shared trace listener for all events goes to the error log
            this.errorTraceListener = new List<TraceListener>();
            this.errorTraceListener.Add(this.logFileListener[RalsatraLogDestination.Error]);
            
        }

        /// <summary>
        /// Gets the level for category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The log level for the specified category.</returns>
        private RalsatraLogLevel GetLevelForCategory(RalsatraLogCategory category)
        {
            // This stays null for any category not listed in the switch. The null check below then
            // leaves only the error-file threshold.
            LogSetting destinationSettings = null;
            RalsatraLogLevel result;
            // "Lowest" means most verbose. The result is the most detailed level that any file
            // taking this category will accept.
            switch (category)
            {
                case RalsatraLogCategory.HardwareCommunication:
                    destinationSettings = this.logSettings[RalsatraLogDestination.Hardware];
                    break;
                
                case RalsatraLogCategory.AuditTrail:
                    destinationSettings = this.logSettings[RalsatraLogDestination.IVD];
                    break;
                
                case RalsatraLogCategory.Other:
                    destinationSettings = this.logSettings[RalsatraLogDestination.Other];
                    break;
                
                case RalsatraLogCategory.Persistence:
                    destinationSettings = this.logSettings[RalsatraLogDestination.Persistence];
                    break;
                
                case RalsatraLogCategory.Service:
                    destinationSettings = this.logSettings[RalsatraLogDestination.Service];
                    break;
                
                case RalsatraLogCategory.User:
                    destinationSettings = this.logSettings[RalsatraLogDestination.User];
                    break;
                
                case RalsatraLogCategory.Presentation:
                    destinationSettings = this.logSettings[RalsatraLogDestination.Presentation];
                    break;
                
                case RalsatraLogCategory.ApplicationFramework:
                    destinationSettings = this.logSettings[RalsatraLogDestination.ApplicationFramework];
                    break;
                
                case RalsatraLogCategory.WpfTrace:
                    destinationSettings = this.logSettings[RalsatraLogDestination.WpfTrace];
                    break;
            }

            // The starting value is Critical, so a category with every file disabled still passes
            // Critical messages.
            result = RalsatraLogLevel.Critical;
            if (this.logSettings[RalsatraLogDestination.Error].Enabled)
            {
                // Every entry reaches the error file, so its level forms a floor for all
                // categories. With the defaults this gives Error.
                result = this.logSettings[RalsatraLogDestination.Error].LogLevel;
            }

            if (category == RalsatraLogCategory.HardwareCommunication)
            {
                // HardwareLevel is read for the hardware category only. The hardware listener is
                // forced on with this level in UpdateLogFileListeners.
                result = GetLowestLevel(result, destinationSettings.HardwareLevel);
            }

            if (destinationSettings != null)
            {
                // For example, Service with the defaults: the file is off and the main file is on
                // at Information, so Error lowered by Information gives Information.
                if (destinationSettings.Enabled || destinationSettings.MainLogEnabled)
                {
                    if (destinationSettings.Enabled)
                    {
                        result = GetLowestLevel(result, destinationSettings.LogLevel);
                    }

                    if (destinationSettings.MainLogEnabled)
                    {
                        result = GetLowestLevel(result, destinationSettings.MainLogLevel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the lowest level.
        /// </summary>
        /// <param name="first">The first level.</param>
        /// <param name="second">The second level.</param>
        /// <returns>The lowest log level.</returns>
        private RalsatraLogLevel GetLowestLevel(RalsatraLogLevel first, RalsatraLogLevel second)
        {
            // Severity order is taken to be Critical, Error, Warning, Information, Verbose. The
            // result is whichever of the two levels is later in that order.
            RalsatraLogLevel result = first;

            // If second is Critical, None or any other value, first is returned unchanged.
            switch (second)
            {
                case RalsatraLogLevel.Error:
                    if (result == RalsatraLogLevel.Critical)
                    {
                        result = RalsatraLogLevel.Error;
                    }

                    break;

                case RalsatraLogLevel.Warning:
                    if (result == RalsatraLogLevel.Critical || result == RalsatraLogLevel.Error)
                    {
                        result = RalsatraLogLevel.Warning;
                    }

                    break;

                case RalsatraLogLevel.Information:
                    if (result == RalsatraLogLevel.Critical || result == RalsatraLogLevel.Error || result == RalsatraLogLevel.Warning)
                    {
                        result = RalsatraLogLevel.Information;
                    }

                    break;

                case RalsatraLogLevel.Verbose:
                    // For example, first Warning and second Verbose gives Verbose; first Verbose
                    // and second Error stays Verbose.
                    if (result == RalsatraLogLevel.Critical || result == RalsatraLogLevel.Error || result == RalsatraLogLevel.Warning || result == RalsatraLogLevel.Information)
                    {
                        result = RalsatraLogLevel.Verbose;
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Gets the log category for a given log destination.
        /// </summary>
        /// <param name="destination">The log destination.</param>
        /// <returns>The log category belonging to the given log destination.</returns>
        private RalsatraLogCategory MapDestinationToCategory(RalsatraLogDestination destination)
        {
            // Main and Error have no category of their own and fall back to Other.
            // UpdateLogFileListeners skips both destinations before calling this.
            RalsatraLogCategory category = RalsatraLogCategory.Other;
            switch (destination)
            {
                case RalsatraLogDestination.Hardware:
                    category = RalsatraLogCategory.HardwareCommunication;
                    break;
                case RalsatraLogDestination.IVD:
                    category = RalsatraLogCategory.AuditTrail;
                    break;
                case RalsatraLogDestination.Other:
                    category = RalsatraLogCategory.Other;
                    break;
                case RalsatraLogDestination.Persistence:
                    category = RalsatraLogCategory.Persistence;
                    break;
                case RalsatraLogDestination.Service:
                    category = RalsatraLogCategory.Service;
                    break;
                case RalsatraLogDestination.User:
                    category = RalsatraLogCategory.User;
                    break;
                case RalsatraLogDestination.Presentation:
                    category = RalsatraLogCategory.Presentation;
                    break;
                case RalsatraLogDestination.WpfTrace:
                    category = RalsatraLogCategory.WpfTrace;
                    break;
                case RalsatraLogDestination.ApplicationFramework:
                    category = RalsatraLogCategory.ApplicationFramework;
                    break;
            }

            return category;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the log settings for a given destination.
        /// </summary>
        /// <param name="destination">The destination.</param>
        /// <param name="enabled">if set to <c>true</c> the destination log file is enabled for logging; otherwise not.</param>
        /// <param name="mainLogEnabled">if set to <c>true</c> log ouput goes to main log file as well.</param>
        /// <param name="level">The level.</param>
        /// <param name="mainLogLevel">The main log level.</param>
        /// <param name="hardwareLogLevel">The hardware log level.</param>
        public void SetLogSetting(RalsatraLogDestination destination, bool enabled, bool mainLogEnabled, RalsatraLogLevel level, RalsatraLogLevel mainLogLevel, RalsatraLogLevel hardwareLogLevel)
        {
            LogSetting destinationSettings = null;
            // This either creates or overwrites the entry. Nothing takes effect on the listeners
            // until UpdateLogSettings runs.
            if (this.logSettings.ContainsKey(destination))
            {
                destinationSettings = this.logSettings[destination];
            }
            else
            {
                destinationSettings = new LogSetting();
                this.logSettings.Add(destination, destinationSettings);
            }

            destinationSettings.Enabled = enabled;
            destinationSettings.LogLevel = level;
            destinationSettings.MainLogEnabled = mainLogEnabled;
            destinationSettings.MainLogLevel = mainLogLevel;
            destinationSettings.HardwareLevel = hardwareLogLevel;
        }

        /// <summary>
        /// Applies the main log level.
        /// </summary>
        /// <param name="logLevel">The log level to apply.</param>
        public void ApplyMainLogLevel(RalsatraLogLevel logLevel)
        {
            // This only changes destinations that have an entry, which leaves out Main.
            // UpdateLogSettings must follow for the change to apply.
            foreach (KeyValuePair<RalsatraLogDestination, LogSetting> pair in this.logSettings)
            {
                pair.Value.MainLogLevel = logLevel;
            }
        }

        /// <summary>
        /// Updates the log file settings.
        /// </summary>
        public void UpdateLogSettings()
        {
            // The thresholds map is rebuilt first, then the listener filters, both from the same
            // logSettings.
            this.BuildMapOfLowestLevels();
            this.UpdateLogFileListeners();
        }

        /// <summary>
        /// Applies the hardware log level.
        /// </summary>
        /// <param name="logLevel">The log level to apply.</param>
        public void ApplyHardwareLogLevel(RalsatraLogLevel logLevel)
        {
            foreach (KeyValuePair<RalsatraLogDestination, LogSetting> pair in this.logSettings)
            {
                // Only the Hardware destination's HardwareLevel is read afterwards. Call
                // UpdateLogSettings for it to apply.
                pair.Value.HardwareLevel = logLevel;
            }
        }

        #endregion

        /// <summary>
        /// Updates the log file listeners: reset all trace settings and specific log levels.
        /// </summary>
        private void UpdateLogFileListeners()
        {
            // empty log level per category each for all trace listeners
            RalsatraRollingFlatFileTraceListener listener = this.logFileListener[RalsatraLogDestination.Main];
            // The main file's filter is rebuilt from scratch from every other destination's
            // MainLogEnabled flag in the loop below.
            listener.LogLevelsPerCategory.Clear();

            RalsatraRollingFlatFileTraceListener errorLogListener = this.logFileListener[RalsatraLogDestination.Error];
            errorLogListener.LogLevelsPerCategory.Clear();

            RalsatraRollingFlatFileTraceListener hardwareListener = this.logFileListener[RalsatraLogDestination.Hardware];
            hardwareListener.LogLevelsPerCategory.Clear();

            LogSetting errorLogSetting = this.logSettings[RalsatraLogDestination.Error];
            // The error file follows its own Enabled flag. Its single filter key is the all-events
            // source name, because that source is the one feeding it.
            errorLogListener.Enabled = errorLogSetting.Enabled;
            errorLogListener.LogLevelsPerCategory.Clear();
            errorLogListener.LogLevelsPerCategory.Add(AllEventsListenerName, errorLogSetting.LogLevel);

            // define level per category for each of the listeners, i.e. add the specific log levels for each listner:
            // Attention: This overwrites defaults and handle "All Events" Entry in a specific way. 
            foreach (RalsatraLogDestination destination in Enum.GetValues(typeof(RalsatraLogDestination)))
            {
                // Main and Error have no own category entry to set. They are configured outside
                // this loop.
                if ((destination == RalsatraLogDestination.Main) || // logging for all 
                    (destination == RalsatraLogDestination.Error)) // the "All Events" log entry
                {
                    continue;
                }

            RalsatraRollingFlatFileTraceListener targetListener = this.logFileListener[destination];
            LogSetting targetSettings = this.logSettings[destination];
            RalsatraLogCategory category = this.MapDestinationToCategory(destination);            

            // A destination's own file is filled with its category only when enabled. Routing to
            // the main file is independent of that.
            targetListener.Enabled = targetSettings.Enabled;
            targetListener.LogLevelsPerCategory.Clear();

            if (targetSettings.Enabled)
            {
                targetListener.LogLevelsPerCategory.Add(category.ToString(), targetSettings.LogLevel);
            }

            if (targetSettings.MainLogEnabled)
            {
                listener.LogLevelsPerCategory.Add(category.ToString(), targetSettings.MainLogLevel);
            }
        }

        // The main file is switched off when no destination routes anything to it.
        if (listener.LogLevelsPerCategory.Count > 0)
        {
            listener.Enabled = true;
        }
        else
        {
            listener.Enabled = false;
        }

            RalsatraLogCategory hardWareCategory = this.MapDestinationToCategory(RalsatraLogDestination.Hardware);
            // This runs after the loop and overrides the hardware file's level with HardwareLevel.
            // The file is switched on even when the Hardware setting is disabled.
            hardwareListener.LogLevelsPerCategory[hardWareCategory.ToString()] = this.logSettings[RalsatraLogDestination.Hardware].HardwareLevel;
            hardwareListener.Enabled = true;
        }

        /// <summary>
        /// Determines whether [Audit Trail] is enabled only for the text log files (not for the log sinks.)
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="category">The category.</param>
        /// <returns>True if logging is enabled for given parameters; otherwise false.</returns>
        private bool IsLogEnabled4TextLog(RalsatraLogLevel level, RalsatraLogCategory category)
        {
            // None is never written to files, whatever the thresholds are.
            if (level == RalsatraLogLevel.None)
            {
                return false;
            }

            // This throws KeyNotFoundException for a category value that is not in the enum.
            RalsatraLogLevel lowestLevel = this.mapOfLowestLevels[category];
            // This relies on more verbose levels having larger numeric values. For example,
            // Warning passes an Information threshold, while Verbose does not.
            if ((int)level <= (int)lowestLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [Audit Trail] is enabled only for all log sinks.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <param name="category">The category.</param>
        /// <returns> True if logging is enabled for given parameters; otherwise false.</returns>
        private bool IsLogEnabled4LogSinks(RalsatraLogLevel level, RalsatraLogCategory category)
        {
            // With no sinks registered the result is false. Each sink is checked without
            // short-circuiting.
            bool isLoggingNeeded = false;

            // iterate over all log sinks.
            foreach (var logSink in this.logLevelProviders.Keys)
            {
                // finally check all individual log sinks
                isLoggingNeeded |= this.IsLogEnabled4LogSink(logSink, level, category);
            }

            return isLoggingNeeded;
        }

        /// <summary>
        /// Determines whether logging is enabled for this log sink.
        /// </summary>
        /// <param name="logSink">The log sink.</param>
        /// <param name="level">The level.</param>        
        /// <param name="category">The category.</param>
        /// <returns>True if logging is enabled for given parameters; otherwise false.</returns>
        private bool IsLogEnabled4LogSink(ILogSink logSink, RalsatraLogLevel level, RalsatraLogCategory category)
        {
            bool isLoggingEnabled = false;
            var levels = this.logLevelProviders[logSink];
            var categories = this.logCategoryProviders[logSink];
            // Registration always stores non-null sets. A sink must list both the level and the
            // category to receive a message.
            if (levels != null && categories != null)
            {
                isLoggingEnabled = levels.Contains(level) && categories.Contains(category);
            }

            return isLoggingEnabled;
        }

        /// <summary>
        /// Setting of log level for each log destination.
        /// </summary>
        private class LogSetting
        {
            #region Properties

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="LogSetting"/> is enabled.
            /// </summary>
            /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
            public bool Enabled { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [main log enabled].
            /// </summary>
            /// <value><c>true</c> if [main log enabled]; otherwise, <c>false</c>.</value>
            public bool MainLogEnabled { get; set; }
            
            /// <summary>
            /// Gets or sets the log level.
            /// </summary>
            /// <value>The log level.</value>
            public RalsatraLogLevel LogLevel { get; set; }

            /// <summary>
            /// Gets or sets the main log level.
            /// </summary>
            /// <value>The main log level.</value>
            public RalsatraLogLevel MainLogLevel { get; set; }

            /// <summary>
            /// Gets or sets the hardware log level.
            /// </summary>
            /// <value>The hardware log level.</value>
            public RalsatraLogLevel HardwareLevel { get; set; }

            #endregion
        }
    }
}
