using System;
using System.Runtime.Serialization;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    /// <summary>
    /// An exception that is raised while the session controller is processing a session.
    /// </summary>
    [Serializable]
    public class SessionControllerException : RalsatraException
    {
        /// <summary>
        /// Initializes a new instance of the SessionControllerException class.
        /// </summary>
        public SessionControllerException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SessionControllerException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        public SessionControllerException(RalsatraMessageBase message) 
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SessionControllerException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public SessionControllerException(RalsatraMessageBase message, Exception innerException) 
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SessionControllerException class. This constructor is needed for serialization.
        /// </summary>
        /// <param name="serializationInfo">The <see cref="SerializationInfo"/> file.</param>
        /// <param name="streamingContext">The <see cref="StreamingContext"/>.</param>
        protected SessionControllerException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
        }
    }
}
