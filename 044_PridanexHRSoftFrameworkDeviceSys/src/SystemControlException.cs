using System;
using Pridanex.HRSoft.Framework.Device.SystemControl.Enums;
using Pridanex.HRSoft.Framework.Device.SystemControl.Message.SpecialMessages;

namespace Pridanex.HRSoft.Framework.Device.SystemControl
{
    /// <summary>
    /// System control protocol exception.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class SystemControlException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemControlException" /> class.
        /// </summary>
        /// <param name="errorType">Type of the error.</param>
        /// <param name="resultMessage">error response message</param>
        public SystemControlException(DeviceSystemControlErrorType errorType, ISystemControlMessage resultMessage)
        {
            // ErrorType lets callers filter errors. SystemControlConnection, for example, treats
            // AddressNotDefined as plain failure instead of rethrowing.
            ErrorType = errorType;
            ResultMessage = resultMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemControlException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="errorType">Type of the error.</param>
        /// <param name="resultMessage">error response message</param>
        public SystemControlException(string message, DeviceSystemControlErrorType errorType, ISystemControlMessage resultMessage) : base(message)
        {
            // Same as above, with a text message passed to the base exception.
            ErrorType = errorType;
            ResultMessage = resultMessage;
        }

        /// <summary>
        /// Gets the type of the error.
        /// </summary>
        /// <value>
        /// The type of the error.
        /// </value>
        public DeviceSystemControlErrorType ErrorType { get; }

        /// <summary>
        /// Gets the error response message.
        /// </summary>
        /// <value>
        /// The error response message.
        /// </value>
        public ISystemControlMessage ResultMessage { get; }
    }
}
