using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.PolicyInjection;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
    /// <summary>
    ///     Implementation for a custom formatter to format log output to files.
    /// </summary>
    [ConfigurationElementType(typeof(CustomFormatterData))]
    public class LogFileFormatter : LogFormatter
    {
        #region Implementation of ILogFormatter Members

        /// <summary>
        ///     Initializes a new instance of the <see cref="LogFileFormatter" /> class.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        public LogFileFormatter(NameValueCollection attributes)
        {
            // The custom formatter configuration builds formatters through a constructor taking
            // this attribute collection, so the signature must stay.
            this.attributes = attributes;
        }

        /// <summary>
        /// Gets or sets the name of the current user.
        /// </summary>
        /// <value>The name of the current user.</value>
        public string CurrentUserName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the formatter includes the information about the current user
        /// given in <see cref="CurrentUserName"/>.
        /// </summary>
        /// <value><c>true</c> if include current user name; otherwise, <c>false</c>.</value>
        public bool IncludeCurrentUserName { get; set; } //// Default is false due to performance issues, but this is wanted in most cases.

        /// <summary>
        ///     Formats the operation begin for loggin output as string.
        /// </summary>
        /// <param name="log"> An object holding the log information as according to the <see cref="LogEntry" /> class.</param>
        /// <returns>A string of the log info, formatted according to the implementation of this method.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303", Justification = "OL: We create a technical string that is not part of globalization.")]
        [SuppressMessage("Microsoft.Naming", "CA2204", Justification = "OL: We create a technical string that is not part of globalization.")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.StringBuilder.AppendFormat(System.String,System.Object,System.Object)", Justification = "DZ: We create a technical string that is not part of globalization.")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Text.StringBuilder.AppendFormat(System.String,System.Object,System.Object,System.Object)", Justification = "DZ: We create a technical string that is not part of globalization.")]
        public override string Format(LogEntry log)
        {
            string message = log.Message;

            // Only call-tracing entries get the expanded message. Every other entry type logs its
            // Message text unchanged.
            TraceLogEntry traceLog = log as TraceLogEntry;
            if (traceLog != null)
            {
                StringBuilder traceMessage = new StringBuilder();
                traceMessage.AppendFormat("Message: {0}, TypeName: {1}, MethodName: {2}", message, traceLog.TypeName, traceLog.MethodName);

                // Each parameter is written as "name: value", with ", " placed only between
                // parameters. A null value prints as the text null.
                bool first = true;
                foreach (var parameter in log.ExtendedProperties)
                {
                    string parameterValueString = "null";
                    if (parameter.Value != null)
                    {
                        parameterValueString = parameter.Value.ToString();
                    }

                    if (!first)
                    {
                        traceMessage.Append(", ");
                    }

                    traceMessage.AppendFormat("{0}: {1}", parameter.Key, parameterValueString);
                    first = false;
                }

                // The semicolon closes the parameter section even when there are no parameters.
                traceMessage.Append(";");

                // The return clause is added only when the return value text is non-empty.
                if (!string.IsNullOrEmpty(traceLog.ReturnValue))
                {
                    traceMessage.Append(" Return: ");
                    traceMessage.Append(traceLog.ReturnValue);
                    traceMessage.Append(";");
                }

                message = traceMessage.ToString();
            }

            // The offset is taken for the converted local instant, so daylight saving time at that
            // moment is reflected. For example, a summer entry gets +02:00 where a winter entry
            // gets +01:00.
            DateTime localTime = log.TimeStamp.ToLocalTime();
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(localTime);

            // No sign is added for negative offsets because offset.Hours already carries the
            // minus. Minutes use Math.Abs to avoid a second sign. For example, -03:30 gives Hours
            // -3 and Minutes 30, written as "-03:30".
            string plus = string.Empty;
            if (offset.Ticks >= 0)
            {
                plus = "+";
            }

            string user = string.Empty;
            // When enabled, the user column is always padded to MaxUserStringLength so later
            // columns line up. A null user name gives a blank column, and longer names are not
            // cut.
            if (IncludeCurrentUserName)
            {
                if (CurrentUserName != null)
                {
                    user = StringFormatter.Format(CultureInfo.InvariantCulture, "user {0} ", CurrentUserName);
                }

                user = user.PadRight(MaxUserStringLength);
            }

            // This requires at least one category on the entry. Category and severity are padded
            // to the longest enum name plus one space, keeping the message column aligned.
            string result = StringFormatter.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ss.fffffff}{1}{2:00}:{3:00}\t{4}{5}{6}{7}", localTime, plus, offset.Hours, Math.Abs(offset.Minutes), log.CategoriesStrings[0].PadRight(MaxLogCategoryStringLength + 1), log.LoggedSeverity.PadRight(MaxLogSeverityStringLength + 1), user, message);
            return result;
        }

        /// <summary>
        /// Checks if a first string matches the given beginning and end dates, so it is in the right timestamp range.
        /// This is only a very basic check, so that this method is faster analysing the log file.
        /// </summary>
        /// <param name="line">The line to check.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end of the time range.</param>
        /// <returns>A value from <see cref="LoglineMatch"/>.</returns>
        public static LoglineMatch DoesLoglineMatch(string line, DateTime start, DateTime end)
        {
            // Unrecognized means the line is too short or its prefix is not a timestamp. This lets
            // callers tell non-entry lines apart from entries outside the range.
            LoglineMatch result = LoglineMatch.Unrecognized;

            if (!string.IsNullOrEmpty(line) && line.Length >= DateTimeHelper.StringLengthLocalTimeWithISO8601)
            {
                // Only the fixed-length leading timestamp is parsed. The rest of the line is not
                // inspected.
                string potentialTimestamp = line.Substring(0, DateTimeHelper.StringLengthLocalTimeWithISO8601);

                DateTime timestamp;
                if (DateTime.TryParseExact(potentialTimestamp, DateTimeHelper.FormatLocalTimeWithISO8601, CultureInfo.InvariantCulture, DateTimeStyles.None, out  timestamp))
                {
                    // Both range bounds are inclusive.
                    if (timestamp >= start && timestamp <= end)
                    {
                        result = LoglineMatch.Match;
                    }
                    else
                    {
                        result = LoglineMatch.NoMatch;
                    }
                }
            }

            return result;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Width of the user column, including the "user " prefix and trailing space.
        /// </summary>
        private const int MaxUserStringLength = 20;

        private readonly NameValueCollection attributes;
        private static int maxLogCategoryStringLength;
        private static int maxLogSeverityStringLength;

        #endregion

        /// <summary>
        /// Computed on first use as the length of the longest enum name and cached in a static
        /// field shared by all instances. Zero means not yet computed.
        /// </summary>
        private static int MaxLogCategoryStringLength
        {
            get
            {
                if (maxLogCategoryStringLength == default(int))
                {
                    foreach (string name in Enum.GetNames(typeof(RalsatraLogCategory)))
                    {
                        maxLogCategoryStringLength = Math.Max(maxLogCategoryStringLength, name.Length);
                    }
                }

                return maxLogCategoryStringLength;
            }
        }

        /// <summary>
        /// Same lazy rule as the category width, based on the names of RalsatraLogLevel.
        /// </summary>
        private static int MaxLogSeverityStringLength
        {
            get
            {
                if (maxLogSeverityStringLength == default(int))
                {
                    foreach (string name in Enum.GetNames(typeof(RalsatraLogLevel)))
                    {
                        maxLogSeverityStringLength = Math.Max(maxLogSeverityStringLength, name.Length);
                    }
                }

                return maxLogSeverityStringLength;
            }
        }
    }
}
