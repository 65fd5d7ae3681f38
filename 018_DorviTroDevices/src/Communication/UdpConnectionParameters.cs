/*
 * Keeps UDP connection settings as named entries of a parameter collection, with defaults and
 * typed properties. Getters unbox the stored entry, so each entry must hold the exact type.
 * Setters forward only changed values to UpdateParameter. UdpConnection reads these values in
 * Init, so changes take effect at the next Open.
 */
using System;
using DorviTro.Core.Parameters;

namespace DorviTro.Devices.Communication
{
    public class UdpConnectionParameters : ParameterCollection
    {
        /// <summary>
        /// Private, so outside code cannot refer to these keys by constant; the timeout and buffer
        /// names match the serial keys.
        /// </summary>
        private struct ParameterNames
        {
            public const string DestinationIP = "DestinationIP";
            public const string DestinationPort = "DestinationPort";
            public const string ReadTimeout = "ReadTimeout";
            public const string WriteTimeout = "WriteTimeout";
            public const string ReadBufferSize = "ReadBufferSize";
            public const string WriteBufferSize = "WriteBufferSize";
        }
        public UdpConnectionParameters()
            : base()
        {
            // The defaults target the limited broadcast address with port 0; timeouts are 1000 ms
            // and both buffers are 4096 bytes.
            this.Parameters.Add(ParameterNames.DestinationIP, "255.255.255.255");
            this.Parameters.Add(ParameterNames.DestinationPort, 0);
            this.Parameters.Add(ParameterNames.ReadTimeout,1000);
            this.Parameters.Add(ParameterNames.WriteTimeout,1000);
            this.Parameters.Add(ParameterNames.ReadBufferSize, 4096);
            this.Parameters.Add(ParameterNames.WriteBufferSize, 4096);
        }

        public string DestinationIP
        {
            get
            {
                return (string)Parameters[ParameterNames.DestinationIP];
            }
            set
            {
                // Ordinal comparison. The string is parsed only in UdpConnection.Init, so a
                // malformed address is stored here without complaint.
                if (!DestinationIP.Equals(value))
                {
                    UpdateParameter(ParameterNames.DestinationIP, value);
                }
            }
        }

        public int DestinationPort
        {
            get
            {
                return (int)Parameters[ParameterNames.DestinationPort];
            }
            set
            {
                if (DestinationPort != value)
                {
                    UpdateParameter(ParameterNames.DestinationPort, value);
                }
            }
        }

        public int ReadTimeout
        {
            get
            {
                // Becomes the socket's ReceiveTimeout, in milliseconds.
                return (int)Parameters[ParameterNames.ReadTimeout];
            }
            set
            {
                if (ReadTimeout != value)
                {
                    UpdateParameter(ParameterNames.ReadTimeout, value);
                }
            }
        }

        public int WriteTimeout
        {
            get
            {
                return (int)Parameters[ParameterNames.WriteTimeout];
            }
            set
            {
                if (WriteTimeout != value)
                {
                    UpdateParameter(ParameterNames.WriteTimeout, value);
                }
            }
        }

        public int ReadBufferSize
        {
            get
            {
                // Sets both the socket receive buffer and the size of the buffer that
                // UdpConnection.Read allocates.
                return (int)Parameters[ParameterNames.ReadBufferSize];
            }
            set
            {
                if (ReadBufferSize != value)
                {
                    UpdateParameter(ParameterNames.ReadBufferSize, value);
                }
            }
        }

        public int WriteBufferSize
        {
            get
            {
                // Applied as the socket's SendBufferSize.
                return (int)Parameters[ParameterNames.WriteBufferSize];
            }
            set
            {
                if (WriteBufferSize != value)
                {
                    UpdateParameter(ParameterNames.WriteBufferSize, value);
                }
            }
        }
    }
}
