using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// Exception for errors while mapping objects
    /// </summary>
    [Serializable]
    public class AutoMapperMappingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMapperMappingException" /> class.
        /// </summary>
        public AutoMapperMappingException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMapperMappingException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public AutoMapperMappingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMapperMappingException" /> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The inner exception.</param>
        public AutoMapperMappingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoMapperMappingException" /> class.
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
        protected AutoMapperMappingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
