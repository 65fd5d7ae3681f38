namespace Pridanex.Usb.Protocol.Modbus.Wrapper
{
    using System;
    using FTD2XX_NET;

    /// <summary>
    /// Wrapper-class for the ftdi-usb-driver. With the <see cref="FTDIWrapper"/> it is possible to open a usb port to communicate with non standard serial driver
    /// </summary>
    public class FTDIWrapper
    {
        /// <summary>
        /// Baudrate to be used by default
        /// </summary>
        private const uint DefBaudRate = 115200;
        /// <summary>
        /// Default timeout settings
        /// </summary>
        private const uint DefReadTimeOut = 200;
        /// <summary>
        /// Default write timeout settings
        /// </summary>
        private const uint DefWriteTimeOut = 200;
        /// <summary>
        /// Baudrate. Tell how much data are sent per second
        /// </summary>
        private uint _baudrate = DefBaudRate;
        /// <summary>
        /// Maximum time in milliseconds to read true data from the port
        /// </summary>
        private uint _readTimeout = DefReadTimeOut;
        /// <summary>
        /// Maximum time in milliseconds to write data to the port
        /// </summary>
        private uint _writeTimeout = DefWriteTimeOut;
        /// <summary>
        /// Byte size
        /// </summary>
        private byte _dataBits = 8;
        /// <summary>
        /// Tell how many databits will be used to identity a data end (8Bit = 0)
        /// </summary>
        private byte _stopBits;
        /// <summary>
        /// Parity settings (0 = off)
        /// </summary>
        private byte _parity;
        /// <summary>
        /// Flowcontrol settings (Software / Hardware)
        /// </summary>
        private ushort _flowControl;
        /// <summary>
        /// XOn Char to detect start of transmission
        /// </summary>
        private byte _xon;
        /// <summary>
        /// XOff Char to detect end of transmission
        /// </summary>
        private byte _xoff;

        /// <summary>
        /// This is a software flag only. It is set after a successful open in OpenBySerialNumber
        /// and cleared by Close and ReInItialize. CyclePort and ResetDevice do not change it.
        /// </summary>
        private bool _portOpen;

        private FTDI _ftdiDevice;
        /// <summary>
        /// Filled by ReadFTDIDeviceList and replaced only when GetDeviceList succeeds. It can
        /// therefore be null or left over from an earlier scan.
        /// </summary>
        private FTDI.FT_DEVICE_INFO_NODE[] _theDeviceList;

        /// <summary>
        /// Std constructor of the FTDIWrapper
        /// </summary>
        protected FTDIWrapper()
        {
            // Leaves every port setting at its field default (115200 baud, 200 ms timeouts).
            InitFtdiPort();
        }

        /// <summary>
        /// Constructor of the FTDIWrapper with a serial speed
        /// </summary>
        /// <param name="baudrate">Baudrate of the port</param>
        public FTDIWrapper(uint baudrate)
        {
            _baudrate = baudrate;
            // The FTDI object is only created here; no device is opened until OpenBySerialNumber.
            InitFtdiPort();
        }

        /// <summary>
        /// Initialize the chanel object by given parameters
        /// </summary>
        private void InitFtdiPort()
        {
            _ftdiDevice = new FTDI();
        }

        /// <summary>
        /// Re-initialize the chanel object with default parameters
        /// </summary>
        public virtual void ReInItialize()
        {
            // Reset and cycle run on the old handle before it is closed and dropped. Afterwards a
            // fresh, unopened FTDI object holds the default settings, while _xon and _xoff keep
            // their last values.
            ResetDevice();
            CyclePort();
            Close();
            _baudrate = DefBaudRate;
            _readTimeout = DefReadTimeOut;
            _writeTimeout = DefWriteTimeOut;
            _dataBits = 8;
            _stopBits = 0;
            _parity = 0;
            _flowControl = 0;
            _portOpen = false;
            _ftdiDevice = new FTDI();
        }

        /// <summary>
        /// Read all available ftdi-usb-drivers
        /// </summary>
        /// <returns></returns>
        public uint ReadFTDIDeviceList()
        {
            // Returns 0 both when no device is attached and when counting fails.
            uint ftdiDeviceCount = 0;

            // Determine the number of FTDI devices connected to the machine
            var ftStatus = GetNumberOfDevices(ref ftdiDeviceCount);

            // Check status
            if (ftStatus != FTDI.FT_STATUS.FT_OK || ftdiDeviceCount == 0)
            {
                return 0;
            }

            // Allocate storage for device info list
            var deviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];

            // Populate our device list
            ftStatus = GetDeviceList(deviceList);

            // If the listing fails, the count is still returned while _theDeviceList keeps its
            // previous content, so count and list can differ. GetDeviceInfoByListIndex checks the
            // index against the list itself.
            if (ftStatus == FTDI.FT_STATUS.FT_OK)
            {
                _theDeviceList = deviceList;
            }

            return ftdiDeviceCount;
        }

        /// <summary>
        /// Returns some spec. info about a specific ftdi-usb device
        /// </summary>
        /// <param name="nIndex">List index of the device (from <see cref="ReadFTDIDeviceList">ReadFTDIDeviceList()</see>)</param>
        /// <param name="sDescription">Device description</param>
        /// <param name="sSerialNumber">Serial number</param>
        /// <param name="sTyp">Typename</param>
        public void GetDeviceInfoByListIndex(uint nIndex, ref string sDescription, ref string sSerialNumber, ref string sTyp)
        {
            // sDescription and sSerialNumber must be non-null on entry even though both are
            // overwritten; sTyp is not checked. An index outside the list, or no list yet, leaves
            // all three empty.
            if (sDescription == null) throw new ArgumentNullException("sDescription");
            if (sSerialNumber == null) throw new ArgumentNullException("sSerialNumber");

            sDescription = string.Empty;
            sSerialNumber = string.Empty;
            sTyp = string.Empty;

            if (_theDeviceList == null || nIndex >= _theDeviceList.Length)
            {
                return;
            }

            var deviceNode = _theDeviceList[nIndex];
            sDescription = deviceNode.Description;
            sSerialNumber = deviceNode.SerialNumber;
            // Type is the driver's device-type enum; ToString yields its member name.
            sTyp = (deviceNode.Type).ToString();
        }

        /// <summary>
        /// Set the baudrate to a new value
        /// </summary>
        /// <param name="nNewBaudrate">New baudrate value</param>
        protected void SetBaudrate(uint nNewBaudrate)
        {
            // Only stored. Like the other setters, it takes effect at the next OpenBySerialNumber,
            // not on a port that is already open.
            _baudrate = nNewBaudrate;
        }

        /// <summary>
        /// Returns with the port speed of the local port instance
        /// </summary>
        /// <returns><see cref="uint">Port speed (baud)</see></returns>
        protected uint GetBaudrate()
        {
            return _baudrate;
        }

        /// <summary>
        /// Setting up the timeout paramemter for the chanel
        /// </summary>
        /// <param name="nReadTo">The waiting time for received data</param>
        /// <param name="nWriteTo">The waiting time to send data</param>
        protected void SetTimeouts(uint nReadTo, uint nWriteTo)
        {
            _readTimeout = nReadTo;
            _writeTimeout = nWriteTo;
        }

        /// <summary>
        /// Configure the chanel for data
        /// </summary>
        /// <param name="nDataBitsConf">Size of the databytes (8-bit is 0)</param>
        /// <param name="nStopBitsConf">The end count of a frame</param>
        /// <param name="nParityConf">Length of the parity check (0 = non)</param>
        protected void SetDataConfig(byte nDataBitsConf, byte nStopBitsConf, byte nParityConf)
        {
            // Passed unchanged to SetDataCharacteristics at the next open.
            _dataBits = nDataBitsConf;
            _stopBits = nStopBitsConf;
            _parity = nParityConf;
        }

        /// <summary>
        /// Set the flow settings of the port chanel
        /// </summary>
        /// <param name="flowControlConf">Function controllsettings for the flow</param>
        /// <param name="xonConf">Charactar for data transmission detection</param>
        /// <param name="xoffConf">Charactar for end of transmission detection</param>
        protected void SetFlowConfig(ushort flowControlConf, byte xonConf, byte xoffConf)
        {
            _flowControl = flowControlConf;
            _xon = xonConf;
            _xoff = xoffConf;
        }

        /// <summary>
        /// Returns with a boolean value if the port instance set to open
        /// </summary>
        /// <remarks>
        /// The meanig of this status is not a hardware flag. To get the true port status use <see cref="GetQueueStatus">GetQueueStatus(ref uint nBytesInBuffer)</see>
        /// </remarks>
        /// <returns><see cref="bool">Port connected?</see></returns>
        protected bool IsPortOpen()
        {
            return _portOpen;
        }

        /// <summary>
        /// Open a connection to the USB-Port
        /// </summary>
        /// <param name="sSerialNumber">Usb-Port/Device serial number</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        protected FTDI.FT_STATUS OpenBySerialNumber(string sSerialNumber)
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                // Issued before the open, while this FTDI object may have no open handle; its
                // status is ignored.
                _ftdiDevice.ResetPort();
                // Open device by its serial number
                ftErrorCondition = _ftdiDevice.OpenBySerialNumber(sSerialNumber);

                // Only the open status is returned. The statuses of the configuration calls below
                // are ignored, so FT_OK does not mean every setting was accepted.
                if (ftErrorCondition == FTDI.FT_STATUS.FT_OK)
                {
                    // Set up device data parameters
                    _ftdiDevice.ResetDevice();
                    // These timeouts, in milliseconds, bound each later Read and Write on this
                    // handle.
                    _ftdiDevice.SetTimeouts(_readTimeout, _writeTimeout);

                    // Both driver buffers are emptied so bytes left from an earlier session are
                    // not taken as part of the next reply.
                    _ftdiDevice.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
                    _ftdiDevice.Purge(FTDI.FT_PURGE.FT_PURGE_TX);

                    // delay for port initialization
                    // this does the trick, reduces the "Write error 7" for cable reloads
                    System.Threading.Thread.Sleep(50);

                    // Set Baud rate
                    _ftdiDevice.SetBaudRate(_baudrate);

                    // Set data characteristics
                    _ftdiDevice.SetDataCharacteristics(_dataBits, _stopBits, _parity);

                    // Set flow control
                    _ftdiDevice.SetFlowControl(_flowControl, _xon, _xoff);

                    // Reached only if no call above threw. An exception after a successful open is
                    // swallowed, and the method then returns FT_OK while _portOpen stays false.
                    _portOpen = true;
                }
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Close the connection
        /// </summary>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        protected FTDI.FT_STATUS Close()
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            // Cleared before the driver call, so the instance reads as closed even when closing
            // fails or throws.
            _portOpen = false;

            // Here and in the wrappers below, a driver exception is swallowed and the initial
            // FT_OK is returned.
            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;
            // Close our device
            try
            {
                ftErrorCondition = _ftdiDevice.Close();
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Send data to the end device
        /// </summary>
        /// <param name="dataBuffer">Data byte array for sending</param>
        /// <param name="uiBytesToWrite">Count of the byte to send</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        public FTDI.FT_STATUS Write(byte[] dataBuffer, uint uiBytesToWrite)
        {
            // The written count is dropped; callers that need it use the protected overload.
            uint uiBytesWritten = 0;
            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                ftErrorCondition = Write(dataBuffer, uiBytesToWrite, ref uiBytesWritten);
            }
            catch (Exception)
            {
            }
            return ftErrorCondition;
        }

        /// <summary>
        /// Send data to the end device
        /// </summary>
        /// <param name="dataBuffer">Data byte array for sending</param>
        /// <param name="uiBytesToWrite">Count of the byte to send</param>
        /// <param name="uiBytesWritten">Count of the physical sendt bytes</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        protected FTDI.FT_STATUS Write(byte[] dataBuffer, uint uiBytesToWrite, ref uint uiBytesWritten)
        {
            uiBytesWritten = 0;

            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                // Note that the Write method is overloaded, so can write string or byte array data
                ftErrorCondition = _ftdiDevice.Write(dataBuffer, (int)uiBytesToWrite, ref uiBytesWritten);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Get data from the ftdi-unit
        /// </summary>
        /// <param name="dataBuffer">Data byte array for receiving</param>
        /// <param name="uiBytesToRead">Count of the byte to receive</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        public FTDI.FT_STATUS Read(byte[] dataBuffer, uint uiBytesToRead)
        {
            // The read count is dropped; callers that need the number of bytes received use the
            // protected overload.
            uint uiBytesRead = 0;
            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;
            try
            {
                ftErrorCondition = Read(dataBuffer, uiBytesToRead, ref uiBytesRead);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Get data from the ftdi-unit
        /// </summary>
        /// <param name="dataBuffer">Data byte array for receiving</param>
        /// <param name="uiBytesToRead">Count of the byte to receive</param>
        /// <param name="uiBytesRead">Count of the physical read bytes</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        protected FTDI.FT_STATUS Read(byte[] dataBuffer, uint uiBytesToRead, ref uint uiBytesRead)
        {
            uiBytesRead = 0;
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                // Waits at most the read timeout set at open. uiBytesRead tells how many of
                // uiBytesToRead actually arrived.
                ftErrorCondition = _ftdiDevice.Read(dataBuffer, uiBytesToRead, ref uiBytesRead);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Resets the chanel to the status after <see cref="OpenBySerialNumber">OpenBySerialNumber(string sSerialNumber)</see>
        /// </summary>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        protected FTDI.FT_STATUS ResetDevice()
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                ftErrorCondition = _ftdiDevice.ResetDevice();
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Delete the input data buffer
        /// </summary>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        public FTDI.FT_STATUS Purge(uint purgemask)
        {
            // purgemask takes FTDI.FT_PURGE flags, which can be combined to clear both buffers in
            // one call.
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                ftErrorCondition = _ftdiDevice.Purge(purgemask);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Get the number of bytes currently in the internal read buffer
        /// </summary>
        /// <param name="nBytesInBuffer">Count of bytes in buffer</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        protected FTDI.FT_STATUS GetQueueStatus(ref uint nBytesInBuffer)
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                // Reports the bytes waiting in the driver's receive queue without consuming them.
                ftErrorCondition = _ftdiDevice.GetRxBytesAvailable(ref nBytesInBuffer);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Get the number of connected usb-devices
        /// </summary>
        /// <param name="nDeviceCount">Count of devices</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        private FTDI.FT_STATUS GetNumberOfDevices(ref uint nDeviceCount)
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                ftErrorCondition = _ftdiDevice.GetNumberOfDevices(ref nDeviceCount);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;

        }

        /// <summary>
        /// Get the ftdi-usb-devicelist
        /// </summary>
        /// <param name="list">Devicelist</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        private FTDI.FT_STATUS GetDeviceList(FTDI.FT_DEVICE_INFO_NODE[] list)
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                // The list must already be sized to the device count, as ReadFTDIDeviceList does.
                ftErrorCondition = _ftdiDevice.GetDeviceList(list);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }

        /// <summary>
        /// Cycles the port - disable, enable power. If the device was already open, it will be closed and a new handle will be required after
        /// CyclePort. However on WinChCe cycling the port causes the PC to crash, so the device is left open.
        /// </summary>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        public FTDI.FT_STATUS CyclePort()
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                // Does not change _portOpen.
                ftErrorCondition = _ftdiDevice.CyclePort();
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }


        /// <summary>
        /// Sends a vendor command request to cancel a bulk transfer
        /// </summary>
        /// <param name="vendorId">Vendor ID</param>
        /// <param name="productId">Product ID</param>
        /// <returns><see cref="FTDI.FT_STATUS">Error constant</see></returns>
        public FTDI.FT_STATUS Reload(ushort vendorId, ushort productId)
        {
            if (_ftdiDevice == null)
            {
                return FTDI.FT_STATUS.FT_INVALID_HANDLE;
            }

            var ftErrorCondition = FTDI.FT_STATUS.FT_OK;

            try
            {
                ftErrorCondition = _ftdiDevice.Reload(vendorId, productId);
            }
            catch (Exception)
            {
            }

            return ftErrorCondition;
        }
    }
}
