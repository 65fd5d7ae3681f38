namespace COM
{
    using System.IO.Ports;

    /// <summary>
    /// The usbt o serial port.
    /// </summary>
    public class USBtoSerialPort
    {
        /// <summary>
        /// The port name.
        /// </summary>
        public string PortName;

        /// <summary>
        /// The baud rate.
        /// </summary>
        public int BaudRate;

        /// <summary>
        /// The stop bits.
        /// </summary>
        public StopBits StopBits;

        /// <summary>
        /// The data bits.
        /// </summary>
        public int DataBits;

        /// <summary>
        /// The parity.
        /// </summary>
        public string Parity;

        /// <summary>
        /// The flow control.
        /// </summary>
        public string FlowControl;

        /// <summary>
        /// The handshake.
        /// </summary>
        public string Handshake;

        /// <summary>
        /// The is port open.
        /// </summary>
        public bool isPortOpen;

        /// <summary>
        /// The info version.
        /// </summary>
        public string InfoVersion;
    }
}
