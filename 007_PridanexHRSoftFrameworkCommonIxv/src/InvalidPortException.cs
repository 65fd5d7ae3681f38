/*
 * Carries the offending port number next to the message and inner exception; each constructor
 * stores its port argument as given.
 */
using System;
using System.Runtime.Serialization;


namespace Pridanex.HRSoft.Framework.Common.IxveFen
{
    [Serializable]
    public class InvalidPortException : Exception
    {
        public InvalidPortException(int port)
        {
            Port = port;
        }

        public InvalidPortException(string message, int port) : base(message)
        {
            Port = port;
        }

        public InvalidPortException(string message, Exception innerException, int port) : base(message, innerException)
        {
            Port = port;
        }

        /// <summary>
        /// Port is set from the port argument, not read from info.
        /// </summary>
        protected InvalidPortException(SerializationInfo info, StreamingContext context, int port) :
            base(info, context)
        {
            Port = port;
        }

        /// <summary>
        /// Being private, Port is readable only inside this class, not by code that catches the
        /// exception.
        /// </summary>
        private int Port { get; }
    }
}
