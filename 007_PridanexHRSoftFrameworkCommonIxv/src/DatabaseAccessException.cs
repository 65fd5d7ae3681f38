using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// Exception for errors while accessing the database
    /// </summary>
    [Serializable]
    public class DatabaseAccessException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessException" /> class.
        /// </summary>
        public DatabaseAccessException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DatabaseAccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner.</param>
        public DatabaseAccessException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAccessException" /> class.
        /// </summary>
        /// <param name="info">
        /// The <see cref="System.Runtime.Serialization.SerializationInfo" />
        /// that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The <see cref="System.Runtime.Serialization.StreamingContext" />
        /// that contains contextual information about the source or destination.
        /// </param>
        /// <exception cref="System.ArgumentNullException">The
        /// <paramref name="info">info</paramref> parameter is null.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult" /> is zero (0). </exception>
        protected DatabaseAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
