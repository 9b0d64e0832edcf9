using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using static Ralsatra.ApplicationFramework.Foundation.Resources.LogMessages;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    /// <summary>
    /// Provides an implementation of the Exception Base class that can be used to track down problems.
    /// </summary>
    [Serializable]
    public partial class RalsatraException : Exception
    {
        private RalsatraMessageBase message;

        /// <summary>
        ///   Initializes a new instance of the RalsatraException class.
        /// </summary>
        public RalsatraException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message"></param>
        public RalsatraException(RalsatraMessageBase message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The wrapped message.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public RalsatraException(RalsatraMessageBase message, Exception innerException)
            : base(message == null ? null : message.ToString(), innerException)
        {
            this.MessageWrapper = message;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RalsatraException"/> class. This constructor is needed for serialization.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected RalsatraException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.MessageWrapper = (RalsatraMessageBase)info.GetValue("MessageWrapper", typeof(RalsatraMessageBase));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("MessageWrapper", this.MessageWrapper, typeof(RalsatraMessageBase));
        }

        /// <summary>
        /// Creates a string representation of the given exceptions.
        /// </summary>
        /// <param name="ex">The Exception to convert.</param>
        /// <param name="mode">The converting mode, which decides only to use a part or everything.</param>
        /// <param name="innerException">Is this an inner exception.</param>
        /// <returns>A string representation of the given exceptions.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "FileVersionInfo only used in DEBUG.")]
        private static string ToString(CultureInfo cultureInfo, Exception ex, ExceptionOutputModes mode, bool innerException)
        {
            StringBuilder builder = new StringBuilder();

            // For the main exception is a non empty header requested also output it
            if (((mode & ExceptionOutputModes.Header) != 0) && !innerException)
            {
                // Only the outermost exception gets this header, so the environment details appear
                // once per report and not again for each inner exception.
                var assemly = Assembly.GetEntryAssembly();
                int major = assemly.GetName().Version.Major;
                int minor = assemly.GetName().Version.Minor;
                int revision = assemly.GetName().Version.Revision;
                int build = assemly.GetName().Version.Build;
                // The entry assembly's version goes in as major, minor, build, revision, but the
                // runtime version goes in as major, minor, revision, build. Reordering either
                // group changes which number lands in which slot of the header text.
                RalsatraMessage header = new RalsatraMessage(MessageKeys.RalsatraException_Header, 
                    assemly.Location,
                    AppDomain.CurrentDomain.FriendlyName,
                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                    System.Threading.Thread.CurrentPrincipal.Identity.Name,
                    Environment.WorkingSet,
                    System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName,
                    System.Threading.Thread.CurrentThread.CurrentUICulture.DisplayName,
                    major, 
                    minor, 
                    build, 
                    revision,
                    Environment.OSVersion.VersionString,
                    Environment.Version.Major,
                    Environment.Version.Minor,
                    Environment.Version.Revision,
                    Environment.Version.Build);
                // The header is always formatted with the invariant culture, whatever culture the
                // caller passed.
                builder.Append(header.ToString(CultureInfo.InvariantCulture));
                builder.Append(Environment.NewLine);
            }

            // In pure MessageText mode, a message identical to the inner exception's is skipped,
            // since the recursion below prints it anyway. For example, a wrapper that copies its
            // inner exception's text appears once, not twice. In any other mode, or with no inner
            // exception, the text is always written.
            if (((mode & ExceptionOutputModes.MessageText) != 0) &&
                ((mode != ExceptionOutputModes.MessageText) ||
                (ex.InnerException == null) ||
                (ex.Message != ex.InnerException.Message)))
            {
                // Separators go only between parts, so the report never starts with a blank line.
                if (builder.Length > 0)
                {
                    builder.Append(Environment.NewLine);
                }

                // If this is a RalsatraException it has a message wrapped RalsatraMessage which should be used instead of the standard message.
                RalsatraException fiex = ex as RalsatraException;
                if (fiex != null)
                {
                    // A missing wrapper yields empty text here rather than the fallback text of
                    // Message.
                    string mw = fiex.MessageWrapper == null ? string.Empty : fiex.MessageWrapper.ToString(cultureInfo);
                    builder.Append(mw);
                }
                else
                {
                    builder.Append(ex.Message);
                }
            }

            if ((mode & ExceptionOutputModes.ClassName) != 0)
            {
                if (builder.Length > 0)
                {
                    builder.Append(Environment.NewLine);
                }

                builder.Append(ex.GetType().FullName);
            }

            if ((mode & ExceptionOutputModes.StackTrace) != 0)
            {
                if (builder.Length > 0)
                {
                    builder.Append(Environment.NewLine);
                }

                builder.Append(ex.StackTrace);
            }

            // Inner exceptions are rendered recursively with the same mode. The flag set to true
            // suppresses a repeated header, and a blank line separates each level.
            Exception innerEx = ex.InnerException;
            if (innerEx != null)
            {
                if (builder.Length > 0)
                {
                    builder.Append(Environment.NewLine);
                    builder.Append(Environment.NewLine);
                }

                builder.Append(ToString(cultureInfo, innerEx, mode, true));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Gets or sets the ralsatra message wrapper.
        /// </summary>
        /// <value>The RalsatraMessageWrapper.</value>
        public virtual RalsatraMessageBase MessageWrapper
        {
            get { return message; }
            private set { this.message = value; }
        }

        /// <summary>
        /// Represents the error message with additional information about the Exception.
        /// </summary>
        public override string Message
        {
            get
            {
                // Return the message contained in this exception by default, or look for a log message.
                if (this.MessageWrapper != null)
                {
                    // This uses the wrapper without a culture argument, whereas the report above
                    // passes the caller's culture.
                    return this.MessageWrapper.ToString();
                }

                // The base message is kept inside the fallback text so its information survives
                // when no wrapper was supplied.
                return "Ralsatra exception" + Environment.NewLine +
                       "This exception does not contain a MessageWrapper object. This exception probably does not correctly " +
                       "implement its constructor. : " + base.Message + " :" +
                       "End of Exception";
            }
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <returns>A string representation of the current exception.</returns>
        public override string ToString()
        {
            // Defaults to every part (header, message, class name, stack trace) in the current
            // culture.
            return ToString(CultureInfo.CurrentCulture, this, ExceptionOutputModes.MessageTextAndClassNameAndHeaderAndStackTrace);
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <param name="cultureInfo">The CultureInfo.</param>
        /// <returns>A string representation of the current exception.</returns>
        public string ToString(CultureInfo cultureInfo)
        {
            return ToString(cultureInfo, this, ExceptionOutputModes.MessageTextAndClassNameAndHeaderAndStackTrace);
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <param name="cultureInfo">The CultureInfo.</param>
        /// <param name="mode">What to output.</param>
        /// <returns>A string representation of the current exception.</returns>
        public string ToString(CultureInfo cultureInfo, ExceptionOutputModes mode)
        {
            return ToString(cultureInfo, this, mode);
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        /// <param name="cultureInfo">The CultureInfo.</param>
        /// <param name="ex">The Exception to convert.</param>
        /// <param name="mode">The converting mode, which decides only to use a part or everything.</param>
        /// <returns>A string representation of the current exception.</returns>
        public static string ToString(CultureInfo cultureInfo, Exception ex, ExceptionOutputModes mode)
        {
            // This entry point always treats the exception as the outermost one, so the header
            // rule applies to it.
            return RalsatraException.ToString(cultureInfo, ex, mode, false);
        }
    }
}
