namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Ralsatra.ApplicationFramework.Internationalization;

    /// <summary>
    /// Signature not found in the system.
    /// </summary>
    [Serializable]
    public class SignatureNotFoundException : RalsatraException
    {
        /// <summary>
        /// Initializes a new instance of the SignatureNotFoundException class.
        /// </summary>
        public SignatureNotFoundException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SignatureNotFoundException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        public SignatureNotFoundException(RalsatraMessageBase message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SignatureNotFoundException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public SignatureNotFoundException(RalsatraMessageBase message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SignatureNotFoundException class. This constructor is needed for serialization.
        /// </summary>
        /// <param name="serializationInfo">The SerializationInfo.</param>
        /// <param name="streamingContext">The StreamingContext.</param>
        protected SignatureNotFoundException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
        }
    }
}
