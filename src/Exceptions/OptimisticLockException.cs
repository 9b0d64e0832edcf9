namespace Ralsatra.ApplicationFramework.Foundation.Exceptions
{
    using System;
    using System.Runtime.Serialization;
    using Ralsatra.ApplicationFramework.Internationalization;

    /// <summary>
    /// An optimistic lock exception.
    /// </summary>
    [Serializable]
    public class OptimisticLockException : PersistenceException
    {
        /// <summary>
        /// Initializes a new instance of the OptimisticLockException class.
        /// </summary>
        public OptimisticLockException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptimisticLockException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message"></param>
        public OptimisticLockException(RalsatraMessageBase message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the OptimisticLockException class with the supplied RalsatraMessage and inner exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public OptimisticLockException(RalsatraMessageBase message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OptimisticLockException"/> class. This constructor is needed for serialization.
        /// </summary>
        /// <param name="serializationInfo">The <see cref="SerializationInfo"/> file.</param>
        /// <param name="streamingContext">The <see cref="StreamingContext"/>.</param>
        protected OptimisticLockException(SerializationInfo serializationInfo, StreamingContext streamingContext) :
            base(serializationInfo, streamingContext)
        {
        }
    }
}
