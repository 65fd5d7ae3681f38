/*
 * Defines the I/O layer of the device hierarchy. IODevice adds abstract byte-array Read and Write,
 * which subclasses implement, plus string overloads that default to address 0 and handle ASCII
 * conversion and Busy/Idle bookkeeping. Subclasses install their own parameter collection through
 * the protected setter. They report each transfer with RaiseDataReadWrite, which routes to
 * DataRead or DataWritten. InputChangedArgs carries an optional address for InputChanged.
 */
using System;
using System.Text;
using DorviTro.Core.Parameters;

namespace DorviTro.Devices
{
    /// <summary>
    /// Address is meaningful only when IsAddressValid is true; the parameterless form leaves it at
    /// 0.
    /// </summary>
    public class InputChangedArgs:EventArgs
    {
        public InputChangedArgs(UInt32 address)
        {
            this.address = address;
            this.addressValid = true;
        }

        public InputChangedArgs()
        {
            addressValid = false;
        }

        #region Private Properties

        private uint address=0;
        private bool addressValid=false;

        #endregion

        #region Public Properties

        public uint Address
        {
            get { return address; }
        }
        

        public bool IsAddressValid
        {
            get { return addressValid; }
        }

        #endregion

    }
    public abstract class IODevice:Device
    {
        #region Public Events

        public event EventHandler<InputChangedArgs> InputChanged;
        public event EventHandler<ReadWriteEventArgs> DataRead;
        public event EventHandler<ReadWriteEventArgs> DataWritten;
        #endregion

        #region Private Fields

        /// <summary>
        /// Generic collection that derived devices replace in their constructors; they also shadow
        /// the property with a typed one.
        /// </summary>
        private ParameterCollection parameters = new ParameterCollection();

        /// <summary>
        /// Buffer length used by the string Read below; SerialPort overwrites it from its
        /// parameters.
        /// </summary>
        private int readBufferSize = 1024;
        #endregion
        #region Properties

        public int ReadBufferSize
        {
            get { return readBufferSize; }
            protected set { readBufferSize = value; }
        }

        public ParameterCollection Parameters
        {
            get 
            { 
                return parameters; 
            }
            protected set 
            { 
                parameters = value; 
            }
        }
        #endregion


        #region Read & Write Methods

        public virtual string Read()
        {
            return Read(0);
        }

        public virtual string Read(uint address)
        {
            // OffLine or Error returns an empty string without touching the device.
            if ((State == DeviceState.OffLine) || (State == DeviceState.Error))
                return String.Empty;

            State = DeviceState.Busy;

            System.Text.ASCIIEncoding asciiEncoder = new ASCIIEncoding();

            // Example: with 1024 bytes and a reply of "OK", the decoded string is "OK" followed by
            // 1022 NUL characters before trimming.
            byte[] dataBuffer = new byte[readBufferSize];
            Read(address, dataBuffer);

            string result = asciiEncoder.GetString(dataBuffer);

            int realStringLength = 0;
            // Keeps the characters up to the first NUL, so "OK" plus NULs becomes "OK"; a leading
            // NUL gives an empty string.
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] == 0x00)
                    break;
                realStringLength++;
            }

            if (realStringLength == 0)
                result = string.Empty;
            else if (realStringLength < result.Length)
                result = result.Substring(0, realStringLength);

            RaiseDataReadWrite(ReadWriteEventArgs.Direction.Read, address, null, result);

            // Sets Idle unconditionally once the byte Read returns.
            State = DeviceState.Idle;
            return result;
        }

        public virtual void Write(string text)
        {
            Write(0, text);
        }

        public virtual void Write(uint address, string text)
        {
            // The call is silently ignored while OffLine or Error; no exception is raised.
            if ((State == DeviceState.OffLine) || (State == DeviceState.Error))
                return;


            State = DeviceState.Busy;


            System.Text.ASCIIEncoding asciiEncoder = new ASCIIEncoding();
            byte[] dataBuffer = asciiEncoder.GetBytes(text);

            Write(address, dataBuffer);

            RaiseDataReadWrite(ReadWriteEventArgs.Direction.Write, address, null, text);

            State = DeviceState.Idle;
        }
        #endregion

        /// <summary>
        /// Any state other than OffLine counts as open, Error included.
        /// </summary>
        public virtual bool IsOpen()
        {
            return (State != DeviceState.OffLine);
        }

        public abstract void Read(uint address,byte[] data);
        public abstract void Write(uint address,byte[]data);

        #region event handling
        protected void OnInputChanged(InputChangedArgs args)
        {
            if (InputChanged != null)
            {
                InputChanged(this, args);
            }
        }

        /// <summary>
        /// Picks the event by direction and copies it to a local, so the null check and the call
        /// see the same delegate.
        /// </summary>
        protected void RaiseDataReadWrite(ReadWriteEventArgs.Direction direction,uint adress,byte[] data,string text)
        {
            EventHandler<ReadWriteEventArgs> raiseEvent=null;

            switch (direction)
            {
                case ReadWriteEventArgs.Direction.Read:
                    raiseEvent = DataRead;
                        break;
                case ReadWriteEventArgs.Direction.Write:
                        raiseEvent = DataWritten;
                        break;

            }

            if (raiseEvent != null)
            {
                try
                {
                    ReadWriteEventArgs readWriteEvent = new ReadWriteEventArgs()
                    {
                        Adress = adress,
                        Data = data,
                        Text = text
                    };
                    raiseEvent(this, readWriteEvent);
                }
                catch (Exception exp)
                {
                    Core.Diagnostics.Trace.Write(exp);
                }

            }
        }

        #endregion
        
    }
}
