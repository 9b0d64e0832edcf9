namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Ralsatra.ApplicationFramework.Internationalization;

    /// <summary>
    /// Represents errors that occur when the XML file for validation is invalid.
    /// </summary>
    [Serializable]
    public class InvalidXMLDataException : RalsatraException
    {
        /// <summary>
        /// Initializes a new instance of the InvalidXMLDataException class.
        /// </summary>
        public InvalidXMLDataException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidXMLDataException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        public InvalidXMLDataException(RalsatraMessageBase message) 
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidXMLDataException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public InvalidXMLDataException(RalsatraMessageBase message, Exception innerException) 
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the InvalidXMLDataException class. This constructor is needed for serialization.
        /// </summary>
        /// <param name="serializationInfo">The <see cref="SerializationInfo"/> file.</param>
        /// <param name="streamingContext">The <see cref="StreamingContext"/>.</param>
        protected InvalidXMLDataException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
