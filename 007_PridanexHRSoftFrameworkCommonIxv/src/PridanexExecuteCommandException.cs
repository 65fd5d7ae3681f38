using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// PridanexExecuteCommandException class for exceptions in an ExecuteCommand UserControl
    /// </summary>
    [Serializable]
    public class PridanexExecuteCommandException : PridanexBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexExecuteCommandException" /> class.
        /// </summary>
        public PridanexExecuteCommandException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexExecuteCommandException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public PridanexExecuteCommandException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexExecuteCommandException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public PridanexExecuteCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexExecuteCommandException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="localizationKey">The localization key.</param>
        public PridanexExecuteCommandException(string message, Exception innerException, string localizationKey) : base(message, innerException, localizationKey)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexExecuteCommandException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected PridanexExecuteCommandException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
