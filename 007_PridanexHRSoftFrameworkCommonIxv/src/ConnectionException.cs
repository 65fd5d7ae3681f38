using System;
using System.Runtime.Serialization;


//!!Do not remove!!
// ReSharper disable once CheckNamespace
namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// ConnectionException class for all connection related exceptions
    /// </summary>
    [Serializable]
    public class ConnectionException : PridanexBaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionException" /> class.
        /// </summary>
        public ConnectionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ConnectionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public ConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Of the ConnectionException constructors, only this one sets LocalizationKey. The others
        /// leave it null, so code that shows a translated text has to fall back to Message. The key
        /// is meant to be one of the ExceptionMessageKeys constants, such as
        /// CONNECTION_TIMEOUT_EXCEPTION. It is stored as given, with no check that a translation
        /// for it exists.
        /// </summary>
        public ConnectionException(string message, Exception innerException, string localizationKey) : base(message, innerException, localizationKey)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected ConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
