/*
 * Carries the offending IP address string next to the usual message and inner exception; each
 * constructor stores its ipAddress argument, as given, in the read-only IpAddress property.
 */
using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    [Serializable]
    public class InvalidIpAddressException : Exception
    {
        /// <summary>
        /// With no message argument, Exception supplies its default message.
        /// </summary>
        public InvalidIpAddressException(string ipAddress)
        {
            IpAddress = ipAddress;
        }

        public InvalidIpAddressException(string message, string ipAddress) : base(message)
        {
            IpAddress = ipAddress;
        }

        public InvalidIpAddressException(string message, Exception innerException, string ipAddress) : base(message,
            innerException)
        {
            IpAddress = ipAddress;
        }

        /// <summary>
        /// IpAddress is set from the ipAddress argument, not read from info.
        /// </summary>
        protected InvalidIpAddressException(SerializationInfo info, StreamingContext context, string ipAddress) :
            base(info, context)
        {
            IpAddress = ipAddress;
        }

        public string IpAddress { get; }
    }
}
