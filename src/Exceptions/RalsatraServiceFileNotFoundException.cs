namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Ralsatra.ApplicationFramework.Internationalization;

    /// <summary>
    /// An exception for when the service file is not found.
    /// </summary>
    [Serializable]
    public class RalsatraServiceFileNotFoundException : RalsatraException
    {
        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileNotFoundException class.
        /// </summary>
        public RalsatraServiceFileNotFoundException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileNotFoundException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        public RalsatraServiceFileNotFoundException(RalsatraMessageBase message) 
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileNotFoundException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public RalsatraServiceFileNotFoundException(RalsatraMessageBase message, Exception innerException) 
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RalsatraServiceFileNotFoundException class. This constructor is needed for serialization.
		/// </summary>
		/// <param name="serializationInfo">The <see cref="SerializationInfo"/> file.</param>
        /// <param name="streamingContext">The <see cref="StreamingContext"/>.</param>
        protected RalsatraServiceFileNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
        }
    }
}
