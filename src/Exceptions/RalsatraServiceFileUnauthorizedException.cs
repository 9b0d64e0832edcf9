namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Ralsatra.ApplicationFramework.Internationalization;

    /// <summary>
    /// An exception that is raised when the service file is unauthorized to be accessed.
    /// </summary>
    [Serializable]
    public class RalsatraServiceFileUnauthorizedException : RalsatraException
    {
        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileUnauthorizedException class.
        /// </summary>
        public RalsatraServiceFileUnauthorizedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileUnauthorizedException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        public RalsatraServiceFileUnauthorizedException(RalsatraMessageBase message) 
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileUnauthorizedException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public RalsatraServiceFileUnauthorizedException(RalsatraMessageBase message, Exception innerException) 
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileUnauthorizedException class. This constructor is needed for serialization.
        /// </summary>
        /// <param name="serializationInfo">The <see cref="SerializationInfo"/> file.</param>
        /// <param name="streamingContext">The <see cref="StreamingContext"/>.</param>
        protected RalsatraServiceFileUnauthorizedException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
        }
    }
}
