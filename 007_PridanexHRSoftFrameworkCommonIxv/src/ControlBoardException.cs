using System;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// Control Board for all control board related exceptions
    /// </summary>
    public class ControlBoardException : PridanexExecuteCommandException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlBoardException" /> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="errorType">The error type.</param>
        public ControlBoardException(string message, Enum errorType) : base(message)
        {
            // Held as System.Enum so any enum type fits, and callers cast it back to read the
            // code. No constructor here sets LocalizationKey, so it stays null.
            ErrorType = errorType;

        }

        /// <summary>
        /// Gets the type of the error.
        /// </summary>
        /// <value>
        /// The type of the error.
        /// </value>
        public Enum ErrorType { get; }
    }
}
