/*
 * Wraps a System.IO.Ports.SerialPort as an IODevice, building the port from a SerialPortParameters
 * object and tracking progress in the inherited State. Open calls Init, which closes any open port
 * and creates a fresh one from the current parameters, so parameter edits take effect on the next
 * Open. Each read or write sets State to Busy, then to Idle on success with a RaiseDataReadWrite
 * notification, or to Error with the exception message kept in lastErrorMsg; exceptions are not
 * rethrown. Byte methods move raw buffers, while the string methods use the port's line-based
 * ReadLine and WriteLine.
 */
using System;
using DorviTro.Devices;
using System.IO.Ports;
using DorviTro.Core.Parameters;

namespace DorviTro.Devices.Communication
{
    public class SerialPort:IODevice
    {
        #region Private Properties
        /// <summary>
        /// Underlying port; null until Init first runs, and replaced by a new instance on each
        /// Init.
        /// </summary>
        private System.IO.Ports.SerialPort serialPort;

        /// <summary>
        /// Set by Init; IsOpen requires it, so a port is never reported open before Init has
        /// configured it.
        /// </summary>
        private bool initialized = false;
        #endregion

        #region public Properties
        public new SerialPortParameters Parameters
        {
            get { return base.Parameters as SerialPortParameters; }
        }
        #endregion

        #region Constructor
        public SerialPort()
            :base()
        {
            // Must be assigned before the subscription and ReadBufferSize copy below, since both
            // read through the typed Parameters property.
            base.Parameters = new SerialPortParameters();

            // Keeps the inherited ReadBufferSize in step when that parameter changes; see
            // parameters_Changed.
            Parameters.ParameterChanged += new EventHandler<EventParameterArg>(parameters_Changed);

            ReadBufferSize = Parameters.ReadBufferSize;
            this.Name = "SerialPort";

            State = DeviceState.OffLine;
        }
        #endregion

        #region Public Methods
        public override void Open()
        {
            // Init closes any open port and builds a new, unopened instance, so the IsOpen check
            // below sees a freshly configured port.
            Init();

            if (!IsOpen())
            {
                try
                {
                    serialPort.Open();

                    if (serialPort.IsOpen)
                    {
                        State = DeviceState.Idle;
                    }
                    else
                    {
                        State = DeviceState.OffLine;
                    }
                }
                catch (Exception exp)
                {
                    Core.Diagnostics.Trace.Write(exp);
                    lastErrorMsg = exp.Message;
                    State = DeviceState.Error;
                }
            }
        }

        public override void Close()
        {
            if (IsOpen())
            {
                try
                {
                    serialPort.Close();
                }
                catch (Exception exp)
                {
                    Core.Diagnostics.Trace.Write(exp);
                    lastErrorMsg = exp.Message;
                    State = DeviceState.Error;
                }


                // Runs even if Close threw: a port that ended up closed is reported OffLine,
                // overriding the Error set in the catch.
                if (!serialPort.IsOpen)
                {
                    State = DeviceState.OffLine;
                }


            }
        }

        public override void Write(uint address,byte[] data)
        {
            State = DeviceState.Busy;

            try
            {
                serialPort.Write(data,0,data.Length);

                RaiseDataReadWrite(ReadWriteEventArgs.Direction.Write, address, data, null);
                State = DeviceState.Idle;        
            }
            catch (Exception exp)
            {
                Core.Diagnostics.Trace.Write(exp);
                lastErrorMsg = exp.Message;
                State = DeviceState.Error;
            }
        }

        public override void Read(uint address,byte[] data)
        {
            State = DeviceState.Busy;

            try
            {
                // Reads at most Parameters.ReadBufferSize bytes into data and returns how many
                // arrived; e.g. if 5 bytes came in, count is 5 and only those 5 are copied into
                // received for the event, while the rest of data is left as it was.
                int count = serialPort.Read(data, 0, Parameters.ReadBufferSize);
                byte[] received = new byte[count];
                Array.Copy(data, received, count);
                RaiseDataReadWrite(ReadWriteEventArgs.Direction.Read, address, received, null);
                State = DeviceState.Idle;
            }
            catch (Exception exp)
            {
                Core.Diagnostics.Trace.Write(exp);
                lastErrorMsg = exp.Message;
                State = DeviceState.Error;
            }
        }

        public override void Write(uint address, string text)
        {
            State = DeviceState.Busy;

            try
            {
                // WriteLine appends the NewLine sequence configured in Init.
                serialPort.WriteLine(text);
                RaiseDataReadWrite(ReadWriteEventArgs.Direction.Write, address, null, text);
                State = DeviceState.Idle;
            }
            catch (Exception exp)
            {
                Core.Diagnostics.Trace.Write(exp);
                lastErrorMsg = exp.Message;
                State = DeviceState.Error;
            }
        }

        public override string Read(uint address)
        {
            State = DeviceState.Busy;

            try
            {
                // Blocks until the NewLine sequence arrives or ReadTimeout elapses; a timeout
                // throws and ends in the catch, returning an empty string.
                string text = serialPort.ReadLine();
                RaiseDataReadWrite(ReadWriteEventArgs.Direction.Read, address, null, text);
                State = DeviceState.Idle;
                return text;

            }
            catch (Exception exp)
            {
                Core.Diagnostics.Trace.Write(exp);
                lastErrorMsg = exp.Message;
                State = DeviceState.Error;

                return "";
            }
        }

        public void Init()
        {
            if (IsOpen())
                Close();


            State = DeviceState.Initialization;

            // Uses the parameter values as they are at this call; later changes only apply after
            // another Init, which Open performs.
            serialPort = new System.IO.Ports.SerialPort(
                Parameters.PortName,
                Parameters.BaudRate,
                Parameters.Parity,
                Parameters.DataBits,
                Parameters.StopBits
                );


            serialPort.Handshake = Parameters.Handshake;
            serialPort.ReadTimeout = Parameters.ReadTimeout;
            serialPort.WriteTimeout = Parameters.WriteTimeout;
            serialPort.ReadBufferSize = Parameters.ReadBufferSize;
            serialPort.WriteBufferSize = Parameters.WriteBufferSize;
            serialPort.NewLine = Parameters.NewLine;

            initialized = true;
        }

        public override bool IsOpen()
        {
            // The checks are chained with && so once serialPort is null the later terms
            // short-circuit and serialPort.IsOpen is never dereferenced.
            bool result = true;

            result = result && (serialPort != null);
            result = result && initialized;
            result = result && serialPort.IsOpen;

            return result;
        }
        #endregion

        protected override void OnDeviceStateChanged()
        {
            
        }

        /// <summary>
        /// Only the ReadBufferSize parameter is mirrored immediately; other changes wait for the
        /// next Init.
        /// </summary>
        private void parameters_Changed(object sender, EventParameterArg e)
        {
            if (e.ParameterName == SerialPortParameters.ParameterNames.ReadBufferSize)
            {
                ReadBufferSize = e.IntParameter;
            }
        }
    }
}
