namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    /// <summary>
    /// Holds the Message Keys for the Localization of exceptions
    /// </summary>
    // !!Do not remove!!
    // ReSharper disable once CheckNamespace
    public static class ExceptionMessageKeys
    {
        /// <summary>
        /// The address is null exception message key
        /// </summary>
        public const string ADDRESS_IS_NULL_EXCEPTION = "AddressIsNullExceptionMessageKey";

        /// <summary>
        /// The connection closed by device exception message key
        /// </summary>
        public const string CONNECTION_CLOSED_BY_DEVICE_EXCEPTION = "ConnectionClosedByDeviceExceptionMessageKey";

        /// <summary>
        /// The connection time out exception message key
        /// </summary>
        public const string CONNECTION_TIMEOUT_EXCEPTION = "ConnectionTimeOutExceptionMessageKey";

        /// <summary>
        /// The host down exception message key
        /// </summary>
        public const string HOST_DOWN_EXCEPTION = "HostDownExceptionMessageKey";

        /// <summary>
        /// The host not found exception message key
        /// </summary>
        public const string HOST_NOT_FOUND_EXCEPTION = "HostNotFoundExceptionMessageKey";

        /// <summary>
        /// The network down exception message key
        /// </summary>
        public const string NETWORK_DOWN_EXCEPTION = "NetworkDownExceptionMessageKey";

        /// <summary>
        /// The port out of range exception message key
        /// </summary>
        public const string PORT_OUT_OF_RANGE_EXCEPTION = "PortOutOfRangeExceptionMessageKey";

        /// <summary>
        /// The Security Exception message key
        /// </summary>
        public const string SECURITY_EXCEPTION = "SecurityExceptionMessageKey";

        /// <summary>
        /// The socket exception message key
        /// </summary>
        public const string SOCKET_EXCEPTION = "SocketExceptionMessageKey";

        /// <summary>
        /// The unexpected connection error exception message key
        /// </summary>
        public const string UNEXPECTED_CONNECTION_ERROR_EXCEPTION = "UnexpectedConnectionErrorExceptionMessageKey";
    }
}
