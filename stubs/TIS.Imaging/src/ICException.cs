// Stands in for The Imaging Source's ICException (an error of the imaging control, with its code).
using System;

namespace TIS.Imaging
{
    public class ICException : Exception
    {
        public enum ErrorCodes
        {
            DEVICE_NOT_AVAILABLE,
            STREAMING_ROLL_ABORTED,
        }

        internal ICException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; private set; }
    }
}
