using System;
using System.Runtime.Serialization;

namespace HR600Algorithm
{
    /// <summary>
    /// An exception that indicates that an algorithm was aborted.
    /// </summary>
    public class AlgorithmAbortedException : Exception
    {
        #region public methods
        #region constructors
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public AlgorithmAbortedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="message">An exception message.</param>
        public AlgorithmAbortedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="message">An exception message.</param>
        /// <param name="innerException">Preceding exception message.</param>
        public AlgorithmAbortedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Streaming context.</param>
        public AlgorithmAbortedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
        #endregion
    }
}
