/*
 * Holds serial port settings as named entries in the inherited parameter collection, seeded with
 * defaults and exposed through typed properties. Getters read an entry by its key and unbox it, so
 * each entry must hold exactly the property's type. Setters compare against the current value and
 * pass only real changes to UpdateParameter. SerialPort copies these values into a new port on
 * Init and listens for changes to ReadBufferSize.
 */
using System;
using System.IO.Ports;
using DorviTro.Core.Parameters;

namespace DorviTro.Devices.Communication
{
    public class SerialPortParameters : ParameterCollection
    {
        /// <summary>
        /// Key strings shared with consumers; SerialPort compares ParameterChanged names against
        /// ReadBufferSize here. The struct only groups static fields and carries no instance data.
        /// </summary>
        public struct ParameterNames
        {
            public static readonly string PortName = "PortName";
            public static readonly string BaudRate = "BaudRate";
            public static readonly string DataBits = "DataBits";
            public static readonly string StopBits = "StopBits";
            public static readonly string Parity = "Parity";
            public static readonly string Handshake = "Handshake";
            public static readonly string ReadTimeout = "ReadTimeout";
            public static readonly string WriteTimeout = "WriteTimeout";
            public static readonly string ReadBufferSize = "ReadBufferSize";
            public static readonly string WriteBufferSize = "WriteBufferSize";
            public static readonly string NewLine = "NewLine";
        }
        
        public SerialPortParameters()
            : base()
        {
            // The defaults give COM1 at 9600 baud, 8 data bits, one stop bit, no parity and no
            // handshake.
            this.Parameters.Add(ParameterNames.PortName, "COM1");
            this.Parameters.Add(ParameterNames.BaudRate, 9600);
            this.Parameters.Add(ParameterNames.DataBits, 8);
            this.Parameters.Add(ParameterNames.StopBits, StopBits.One);
            this.Parameters.Add(ParameterNames.Parity, Parity.None);
            this.Parameters.Add(ParameterNames.Handshake, Handshake.None);
            // -1 matches the framework's infinite timeout, so reads wait without limit;
            // WriteTimeout below uses the same default.
            this.Parameters.Add(ParameterNames.ReadTimeout, -1);
            this.Parameters.Add(ParameterNames.WriteTimeout, -1);
            // 4096 also becomes SerialPort's ReadBufferSize and the byte count requested by its
            // byte-array Read.
            this.Parameters.Add(ParameterNames.ReadBufferSize, 4096);
            this.Parameters.Add(ParameterNames.WriteBufferSize, 4096);
            // A carriage return ends each line written by WriteLine and read by ReadLine.
            this.Parameters.Add(ParameterNames.NewLine, "\r");
        }

        public String PortName
        {

            get
            {
                // Direct cast: a non-string entry throws InvalidCastException.
                return (String)Parameters[ParameterNames.PortName];
            }
            set
            {
                // String.Equals is ordinal and case-sensitive, so "com1" counts as a change from
                // "COM1".
                if (!this.PortName.Equals(value))
                {
                    UpdateParameter(ParameterNames.PortName, value);
                }
            }

        }

        public int BaudRate
        {

            get
            {
                // Unboxing requires exactly a boxed int; a boxed long or short stored under this
                // key would throw.
                return (int)Parameters[ParameterNames.BaudRate];
            }
            set
            {
                // Equal values skip UpdateParameter, so assigning the same baud rate records no
                // change.
                if (this.BaudRate != value)
                {
                    UpdateParameter(ParameterNames.BaudRate, value);
                }
            }

        }

        public int DataBits
        {

            get
            {
                return (int)Parameters[ParameterNames.DataBits];
            }
            set
            {
                if (this.DataBits != value)
                {
                    UpdateParameter(ParameterNames.DataBits, value);
                }
            }
        }

        public StopBits StopBits
        {

            get
            {
                return (StopBits)Parameters[ParameterNames.StopBits];
            }
            set
            {
                if (this.StopBits != value)
                {
                    UpdateParameter(ParameterNames.StopBits, value);
                }
            }
        }

        public Parity Parity
        {
            get
            {
                return (Parity)Parameters[ParameterNames.Parity];
            }
            set
            {
                if (this.Parity != value)
                {
                    UpdateParameter(ParameterNames.Parity, value);
                }
            }
        }

        public Handshake Handshake
        {

            get
            {
                return (Handshake)Parameters[ParameterNames.Handshake];
            }
            set
            {
                if (this.Handshake != value)
                {
                    UpdateParameter(ParameterNames.Handshake, value);
                }
            }
        }

        public int ReadTimeout
        {

            get
            {

                return (int)Parameters[ParameterNames.ReadTimeout];
            }
            set
            {
                // Timeouts are milliseconds as used by System.IO.Ports, and they reach the port
                // only at the next Init.
                if (this.ReadTimeout != value)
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
                if (this.WriteTimeout != value)
                {
                    UpdateParameter(ParameterNames.WriteTimeout, value);
                }
            }
        }

        public int ReadBufferSize
        {
            get
            {
                // SerialPort.Read uses this as its requested count, and SerialPort listens for
                // changes to this key.
                return (int)Parameters[ParameterNames.ReadBufferSize];
            }

            set
            {
                if (this.ReadBufferSize != value)
                {
                    UpdateParameter(ParameterNames.ReadBufferSize, value);
                }
            }
        }

        public int WriteBufferSize
        {

            get
            {
                // Applied to the port's write buffer only when Init builds the port.
                return (int)Parameters[ParameterNames.WriteBufferSize];
            }
            set
            {
                if (this.WriteBufferSize != value)
                {
                    UpdateParameter(ParameterNames.WriteBufferSize, value);
                }
            }
        }

        public String NewLine
        {

            get
            {
                return (String)Parameters[ParameterNames.NewLine];
            }
            set
            {
                // Equals is called on the current value, so the stored NewLine must not be null.
                if (!this.NewLine.Equals(value))
                {
                    UpdateParameter(ParameterNames.NewLine, value);
                }
            }
        }

    }
}
