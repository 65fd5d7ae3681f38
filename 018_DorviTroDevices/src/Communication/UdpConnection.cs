/*
 * Sends and receives datagrams to one destination through a UdpClient, exposed as an IODevice.
 * Open calls Init, which creates a new UdpClient, parses the destination address into ipEndPoint
 * and copies timeouts and buffer sizes from UdpConnectionParameters, then connects the client so
 * Send and Receive need no address. Byte reads and writes throw when State is OffLine, and
 * otherwise set Busy, then Idle or Error with lastErrorMsg. String methods convert to and from
 * ASCII and delegate to the byte methods. IsOpen also brings State in line with the socket's
 * Connected flag.
 */
using System;
using System.Text;
using DorviTro.Core.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DorviTro.Devices.Communication;

namespace DorviTro.Devices.Communication
{
    public class UdpConnection:IODevice
    {
        /// <summary>
        /// Created at construction so IsOpen can query Client before any Open; Init replaces it.
        /// </summary>
        private volatile UdpClient udpClient = new UdpClient();
        private IPEndPoint ipEndPoint;
        private ASCIIEncoding asciiEncoder = new ASCIIEncoding();

        #region public Properties
        public new UdpConnectionParameters Parameters
        {
            get { return base.Parameters as UdpConnectionParameters; }
        }
        #endregion

        #region Constructor
        public UdpConnection():base()
        {
            base.Parameters = new UdpConnectionParameters();
            this.Name = "UdpConnection";

            
        }
        #endregion
     
        #region Public Methods
        public void Init()
        {
            State = DeviceState.Initialization;

            udpClient = new UdpClient();
            IPAddress ipAddress;
            if (IPAddress.TryParse(Parameters.DestinationIP, out ipAddress))
            {
                // On a parse failure ipEndPoint keeps its previous value, null if never set, and
                // the Connect in Open uses it as is.
                ipEndPoint = (new IPEndPoint(ipAddress, Parameters.DestinationPort));
            }
            else
            {
                Trace.Write(TraceTypes.Warning, "Could not initialize UdpConnection. IP address is probably wrong or in wrong format.");
            }

            udpClient.Client.SendTimeout = Parameters.WriteTimeout;
            udpClient.Client.ReceiveTimeout = Parameters.ReadTimeout;
            udpClient.Client.SendBufferSize = Parameters.WriteBufferSize;
            udpClient.Client.ReceiveBufferSize = Parameters.ReadBufferSize;
        }

        protected override void OnDeviceStateChanged()
        {
            
        }

        public override void Open()
        {
            Init();

            try
            {
                // Connect on a UDP socket only fixes the default remote end point and makes no
                // handshake, so Idle here does not mean the peer is reachable.
                udpClient.Connect(ipEndPoint);
                State = DeviceState.Idle;
            }
            catch (Exception exp)
            {
                Trace.Write(exp);
                lastErrorMsg = exp.Message;
                State = DeviceState.Error;
            }

        }
        
        public override void Close()
        {
            try
            {
                udpClient.Close();
                // State becomes OffLine only if Close did not throw; on failure the previous State
                // stays.
                State = DeviceState.OffLine;
            }
            catch (Exception exp)
            {
                Trace.Write(exp);
                lastErrorMsg = exp.Message;
            }
        }

        public override void Write(uint address,byte[] data)
        {
            // Only the OffLine state is refused with an exception; Error or Initialization still
            // attempt the send.
            if (State != DeviceState.OffLine)
            {
                State = DeviceState.Busy;
                int length = data.Length;

                try
                {
                    udpClient.Send(data, length);
                    RaiseDataReadWrite(ReadWriteEventArgs.Direction.Write, address, data, null);
                    State = DeviceState.Idle;
                }
                catch (Exception exp)
                {
                    Trace.Write(exp);
                    lastErrorMsg = exp.Message;
                    State = DeviceState.Error;
                }
            }
            else
                throw new Exception("The udp connection is not open, cannot write data");
        }

        public override void Read(uint address,byte[] data)
        {
            if (State != DeviceState.OffLine)
            {
                State = DeviceState.Busy;

                try
                {
                    // Receive fills data from its start, up to data.Length bytes; e.g. a 12-byte
                    // datagram gives count 12 and a 12-byte copy for the event.
                    int count = udpClient.Client.Receive(data);
                    byte[] received = new byte[count];
                    Array.Copy(data, received, count);
                    RaiseDataReadWrite(ReadWriteEventArgs.Direction.Read, address, received, null);
                    State = DeviceState.Idle;
                }
                catch (Exception exp)
                {
                    Trace.Write(exp);
                    lastErrorMsg = exp.Message;
                    State = DeviceState.Error;
                }
            }
            else
                throw new Exception("The udp connection is not open, cannot read data");
        }

        public override void Write(uint adress,string text)
        {
            // ASCII encoding replaces characters outside the 0 to 127 range with '?'.
            byte[] message = asciiEncoder.GetBytes(text);
            Write(adress, message);
            RaiseDataReadWrite(ReadWriteEventArgs.Direction.Write, adress, message, text);
        }

        public override string Read(uint adress)
        {
            byte[] message = new byte[Parameters.ReadBufferSize];
            Read(adress, message);
            // The byte Read reports failure only through State, so Error is checked here to return
            // an empty string instead of decoding the buffer.
            if (State == DeviceState.Error)
                return string.Empty;

            string messageString=asciiEncoder.GetString(message);
            RaiseDataReadWrite(ReadWriteEventArgs.Direction.Read, adress, message, messageString);

            return messageString;
        }

        public override bool IsOpen()
        {
            if (udpClient.Client == null)
                return false;

            // Connected reflects the last successful Connect rather than whether the peer is
            // currently reachable.
            bool returnValue = udpClient.Client.Connected;

            // Update the state of the Device If it is already connected
            if (returnValue)
            {
                // A connected socket promotes OffLine or Initialization to Idle, so calling IsOpen
                // can itself change State.
                if ((State==DeviceState.OffLine)||(State==DeviceState.Initialization))
                    State = DeviceState.Idle;
            }
            else
            {
                // Update the Device State if the device is not connected anymore.
                // e.g. a PC moves to a different network
                if ((State == DeviceState.Busy) || (State == DeviceState.Idle))
                {
                    lastErrorMsg = "The UDP Port is not connected anymore";
                    State = DeviceState.Error;
                }
            }           

            return returnValue;
        }
        #endregion
    }
}
