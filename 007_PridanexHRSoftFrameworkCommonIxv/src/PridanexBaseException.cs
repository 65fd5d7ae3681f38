using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// PridanexBaseException class for all exceptions
    /// </summary>
    public class PridanexBaseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexBaseException" /> class.
        /// </summary>
        public PridanexBaseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexBaseException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PridanexBaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexBaseException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public PridanexBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexBaseException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="localizationKey">The localization key.</param>
        public PridanexBaseException(string message, Exception innerException, string localizationKey) : base(message, innerException)
        {
            // LocalizationKey is the only state this class adds to Exception. It is set only by
            // this constructor, or by a subclass through the protected setter, as
            // MotionControlException does. Every other path leaves it null. A null or empty key is
            // stored without a check, so whoever turns the key into display text decides the
            // fallback. Subclasses that want a key must either chain to this constructor or assign
            // the setter after calling another base constructor.
            LocalizationKey = localizationKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexBaseException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected PridanexBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the localization key.
        /// </summary>
        /// <value>
        /// The localization key.
        /// </value>
        public string LocalizationKey { get; protected set; }
    }
}
