using System;
using System.Runtime.Serialization;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    /// <summary>
    /// An exception that occurs when a general persistence error occurs.
    /// </summary>
    [Serializable]
    public class PersistenceException : RalsatraException
    {
        /// <summary>
        /// Initializes a new instance of the PersistenceException class.
        /// </summary>
        public PersistenceException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PersistenceException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message"></param>
        public PersistenceException(RalsatraMessageBase message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PersistenceException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public PersistenceException(RalsatraMessageBase message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceException"/> class. This constructor is needed for serialization.
        /// </summary>
        /// <param name="serializationInfo">The <see cref="SerializationInfo"/> file.</param>
        /// <param name="streamingContext">The <see cref="StreamingContext"/>.</param>
        protected PersistenceException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
        }
    }
}
