/*
 * Plain holder for serial port settings (baud rate, data bits, parity, stop bits, handshake, port
 * name) plus a flag for whether the port is open.
 */
using System.IO.Ports;

namespace COM.Interfaces
{
    public class USBtoSerialPort
    {

        public int BaudRate;
        public int DataBits;
        public string FlowControl;
        public string Handshake;
        public string InfoVersion;
        public string Parity;
        public string PortName;

        public StopBits StopBits;
        public bool isPortOpen;

      
    }



   
}
