using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// Motion Control PridanexExecute Command Exception 
    /// </summary>
    public class MotionControlException : PridanexExecuteCommandException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlException" /> class.
        /// </summary>
        public MotionControlException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="errorType">The error type.</param>
        public MotionControlException(string message, Enum errorType) : base(message)
        {
            // A null second argument is ambiguous between this overload and the Exception one, so
            // it needs a cast such as (Enum)null. LocalizationKey stays null here; the
            // three-argument overload attaches a key.
            ErrorType = errorType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="errorType">The error type.</param>
        /// <param name="localizationKey">
        /// The localization key, here is useful if you just want to enter the ErrorCode
        /// e.g. 104 and use it as error contnent like "Error104MessageKey"
        /// </param>
        public MotionControlException(string message, Enum errorType, string localizationKey) : base(message)
        {
            // ErrorType and LocalizationKey are independent. The key is not derived from the enum
            // value, so callers must pass both consistently.
            ErrorType = errorType;
            // Assigned through the protected setter because the base is called with the message
            // only. Unlike the other key overload, this one passes no inner exception.
            LocalizationKey = localizationKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception,
        /// or a null reference (Nothing in Visual Basic) if no inner exception is specified.
        /// </param>
        public MotionControlException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception,
        /// or a null reference (Nothing in Visual Basic) if no inner exception is specified.
        /// </param>
        /// <param name="localizationKey">
        /// The localization key, here is useful if you just want to enter the ErrorCode
        /// e.g. 104 and use it as error contnent like "Error104MessageKey"
        /// </param>
        public MotionControlException(string message, Exception innerException, string localizationKey) : base(message, innerException, localizationKey)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlException" /> class.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        protected MotionControlException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Set only by the two constructors that take errorType, and null otherwise. Held as
        /// System.Enum so any enum type fits, and callers cast it back to the concrete type.
        /// </summary>
        public Enum ErrorType { get; }

    }
}
