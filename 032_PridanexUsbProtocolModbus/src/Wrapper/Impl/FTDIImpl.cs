namespace Pridanex.Usb.Protocol.Modbus.Wrapper.Impl
{
    using System;
    using FTD2XX_NET;

    /// <summary>
    /// Implementation class for FTDI chanel connection
    /// </summary>
    public class FTDIImpl : FTDIWrapper
    {
        /// <summary>
        /// Welcome constant for "okay, all fine"
        /// </summary>
        private const uint UsbErrorNone = 0;
        /// <summary>
        /// Error constant for "data frame"-error
        /// </summary>
        private const uint UsbErrorFrame = 1;
        /// <summary>
        /// Error constant for "device-unknown"-error
        /// </summary>
        private const uint UsbErrorDevice = 2;
        /// <summary>
        /// Error constant for "device-disconnected"-error
        /// </summary>
        private const uint UsbErrorDisconnect = 3;
        /// <summary>
        /// Error constant for "general port error"
        /// </summary>
        private const uint UsbErrorUnknown = 4;
        /// <summary>
        /// Maximum count of in a row with fatal ComErrors before a global error response will be taken
        /// </summary>
        private const int ComMaxError = 8;

        /// <summary>
        /// Gets the serial number to find the corresponding usb-port/device
        /// </summary>
        private string _serialNumber = string.Empty;

        /// <summary>
        /// Holds one of the UsbError constants, read through IsComError and
        /// GetCommunicationErrorCode.
        /// </summary>
        private uint _errorCode;
        /// <summary>
        /// Counts RestartUsbPort calls, whether or not the port is reopened.
        /// </summary>
        private long _totalInterrupts;
        /// <summary>
        /// Consecutive failed CheckCom calls. Cleared by a successful CheckCom, by ResetComErrors
        /// and by SetSerialNumber.
        /// </summary>
        private long _failCount;
        /// <summary>
        /// Lifetime totals of CheckCom calls and of failed ones; nothing here resets them.
        /// </summary>
        private long _totalFrames;
        private long _totalErrors;

        /// <summary>
        /// Dataarray for private purpose
        /// </summary>
        protected readonly byte[] DataBuffer;
        /// <summary>
        /// Internal <see cref="FTDI.FT_STATUS">FT_STATUS code</see> to store
        /// </summary>
        private FTDI.FT_STATUS _ftLastStatus;

        /// <summary>
        /// Constructor of the universal client
        /// </summary>
        protected FTDIImpl(string serialNumber)
        {
            _serialNumber = serialNumber;
            // DataBuffer is readonly and still null here, so every instance gets its own 5000-byte
            // reply buffer. Each read writes from index 0, overwriting the previous reply.
            if (DataBuffer == null)
            {
                DataBuffer = new byte[5000];
            }
        }

        /// <summary>
        /// Update the serialnumber of the usb-port/device to use for connection
        /// </summary>
        /// <param name="sSerialNumber">Serialnumber of the usb device</param>
        public void SetSerialNumber(string sSerialNumber)
        {
            // The error state is cleared and the current handle is reset and cycled before
            // switching. The new serial number is used by the next OpenBySerialNumber, which
            // ReadFromComport calls only while IsPortOpen is false.
            ResetComErrors();
            ResetDevice();
            CyclePort();
            _serialNumber = sSerialNumber;
        }

        /// <summary>
        /// Auto open and close function
        /// </summary>
        /// <param name="dataRequest">Data byte array for sending</param>
        /// <param name="uiTelegramCount">Count of the byte to send</param>
        /// <param name="uiLength">Count of the byte to receive</param>
        /// <param name="bClose">Boolean to close the connection after instruction</param>
        /// <returns>Count of read bytes</returns>
        /// <remarks>If a connection all already open, <see cref="ReadFromComport"> it will use it; if not a connection will be opened</see></remarks>
        protected uint ReadFromComport(byte[] dataRequest, uint uiTelegramCount, uint uiLength, bool bClose)
        {
            uint uiRBytes = 0;
            FTDI.FT_STATUS ftStatus;

            // Opens lazily with the current serial number and the stored settings.
            if (!IsPortOpen())
            {
                ftStatus = OpenBySerialNumber(_serialNumber);
                // Every failure path returns 0 and records the status in _ftLastStatus for
                // RequestUsbErrorFail. These early returns skip the close even when bClose is
                // true.
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    _ftLastStatus = ftStatus;
                    return 0;
                }
            }

            uint uiWBytes = 0;

            ftStatus = Write(dataRequest, uiTelegramCount, ref uiWBytes);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                _ftLastStatus = ftStatus;
                return 0;
            }

            // Waits for up to uiLength bytes or the read timeout. The count returned can be lower
            // than uiLength, including 0.
            ftStatus = Read(DataBuffer, uiLength, ref uiRBytes);

            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                _ftLastStatus = ftStatus;
                return 0;
            }

            if (bClose)
            {
                Close();
            }

            return uiRBytes;
        }

        /// <summary>
        /// Auto open and close function
        /// </summary>
        /// <param name="uiLength">Count of the byte to receive</param>
        /// <param name="bClose">Boolean to close the connection after instruction</param>
        /// <returns>Count of read bytes</returns>
        public uint ReadFromComport(uint uiLength, bool bClose)
        {
            uint nReadBytes = 0;
            FTDI.FT_STATUS ftStatus;

            if (!IsPortOpen())
            {
                ftStatus = OpenBySerialNumber(_serialNumber);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    _ftLastStatus = ftStatus;
                    return 0;
                }
            }

            // nReadBytes first holds the number of queued bytes, and the read below overwrites it
            // with the number actually read. With nothing queued, the method returns 0 at once
            // instead of waiting for the read timeout.
            ftStatus = GetQueueStatus(ref nReadBytes);

            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                _ftLastStatus = ftStatus;
                return 0;
            }

            if (nReadBytes > 0)
            {
                // Asks for uiLength bytes, not the queued count, so with fewer bytes queued this
                // waits up to the read timeout. Example: 3 bytes queued and uiLength 10 returns 3
                // after the timeout unless more arrive.
                ftStatus = Read(DataBuffer, uiLength, ref nReadBytes);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    _ftLastStatus = ftStatus;
                    return 0;
                }
            }

            if (bClose)
            {
                Close();
            }

            return nReadBytes;
        }

        /// <summary>
        /// Overload auto open and close function
        /// </summary>
        /// <param name="nBaudrate">New portspeed</param>
        /// <param name="dataRequest">Data byte array for sending</param>
        /// <param name="uiTelegramCount">Count of the byte to send</param>
        /// <param name="uiLength">Count of the byte to receive</param>
        /// <param name="bClose">Boolean to close the connection after instruction</param>
        /// <returns>Count of read bytes</returns>
        /// <remarks>Calls the main this[with the boolean term (bCLose)]</remarks>
        protected uint ReadFromComport(uint nBaudrate, byte[] dataRequest, uint uiTelegramCount, uint uiLength, bool bClose)
        {
            // The new baud rate is only applied when the port is opened. If it is already open,
            // the request goes out at the current rate.
            SetBaudrate(nBaudrate);
            var uiRBytes = ReadFromComport(dataRequest, uiTelegramCount, uiLength, bClose);
            return uiRBytes;
        }

        /// <summary>
        /// Setup procedure to set a byte-content from the local byte buffer
        /// </summary>
        /// <param name="cContent">New char content for the byte array</param>
        /// <param name="uiByteNr">Index in the array</param>
        public void SetBufferAt(byte cContent, uint uiByteNr)
        {
            // An index of 5000 or above throws IndexOutOfRangeException.
            DataBuffer[uiByteNr] = cContent;
        }

        /// <summary>
        /// Returns with the content of one byte at a specific position in the data buffer array
        /// </summary>
        /// <param name="uiByteNr">Position in the bytearray</param>
        /// <returns><see cref="uint">Value of the selected byte position</see></returns>
        protected uint RetByte(uint uiByteNr)
        {
            return DataBuffer[uiByteNr];
        }

        /// <summary>
        /// Returns with the content of two single byte combined as the ushort words
        /// </summary>
        /// <param name="uiByteNr">Index of the start in the local data array</param>
        /// <returns><see cref="uint">Value based on the two data array content values</see></returns>
        public uint RetWord(uint uiByteNr)
        {
            // Uses machine byte order, so on a little-endian host DataBuffer[uiByteNr] is the low
            // byte. Example: 0x34, 0x12 -> 0x1234 (4660).
            var bytes = new[] { DataBuffer[uiByteNr], DataBuffer[uiByteNr + 1] };
            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Returns with the content of four single byte combined as the float value
        /// </summary>
        /// <param name="uiByteNr">Index of the start in the local data array</param>
        /// <returns><see cref="float">Value based on the four data array content values</see></returns>
        public float RetFloat(uint uiByteNr)
        {
            // Same byte order as RetWord; uiByteNr + 3 must stay below 5000.
            var bytes = new[] { DataBuffer[uiByteNr], DataBuffer[uiByteNr + 1], DataBuffer[uiByteNr + 2], DataBuffer[uiByteNr + 3] };
            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// How reacting or fixing the current error condition
        /// </summary>
        /// <remarks>
        /// Procedure is automatic, but it could be better assign a directly response on status code f.e. <see cref="UsbErrorDisconnect"> in case the device has disconected</see>
        /// </remarks>
        public void RequestUsbErrorFail()
        {
            // _ftLastStatus is set only by failures in ReadFromComport and is never cleared, so
            // this acts on the most recent recorded driver failure; FT_OK means none was recorded.
            // The code set in each case replaces the UsbErrorFrame set by IncFail.
            switch (_ftLastStatus)
            {
                case FTDI.FT_STATUS.FT_OK: // default ok > try auto reset with restart and clear the message
                    // Restart reopens the port only if it was open. Terminate leaves it closed, so
                    // the next ReadFromComport reopens it.
                    RestartUsbPort();
                    _errorCode = UsbErrorNone;
                    break;
                case FTDI.FT_STATUS.FT_INVALID_HANDLE: // Device handle relita disconnect
                    RestartUsbPort();
                    _errorCode = UsbErrorNone;
                    break;
                case FTDI.FT_STATUS.FT_DEVICE_NOT_FOUND: // Device seems to be physically disconnected
                    RestartUsbPort();
                    _errorCode = UsbErrorDevice;
                    break;
                case FTDI.FT_STATUS.FT_DEVICE_NOT_OPENED: // timeout cause the com (it is typically a fatal io error)
                    RestartUsbPort();
                    _errorCode = UsbErrorNone;
                    break;
                case FTDI.FT_STATUS.FT_IO_ERROR: // IO error (called by timeout)
                    TerminateUsbPort();
                    _errorCode = UsbErrorDisconnect;
                    break;
                case FTDI.FT_STATUS.FT_INSUFFICIENT_RESOURCES: // timeout cause the com (it is typically a fatal io error)
                    TerminateUsbPort();
                    _errorCode = UsbErrorNone;
                    break;
                case FTDI.FT_STATUS.FT_INVALID_PARAMETER: // device not longer valid
                    TerminateUsbPort();
                    _errorCode = UsbErrorUnknown;
                    break;
                case FTDI.FT_STATUS.FT_INVALID_BAUD_RATE: // device not longer valid
                    RestartUsbPort();
                    _errorCode = UsbErrorNone;
                    break;
                default:
                    TerminateUsbPort();
                    _errorCode = UsbErrorUnknown;
                    break;
            }
        }

        /// <summary>
        /// Called in case of error to reset the port wrapping
        /// </summary>
        private void TerminateUsbPort()
        {
            // Close runs first so _portOpen is false and the next ReadFromComport reopens the
            // device.
            Close();
            ResetDevice();
        }

        /// <summary>
        /// Called in case of error to restart the connection
        /// </summary>
        private void RestartUsbPort()
        {
            // Captured before Close, which clears the flag.
            var boolPortOpen = IsPortOpen();

            Close();
            ResetDevice();
            _totalInterrupts++;
            if (boolPortOpen)
            {
                // A failed reopen falls back to TerminateUsbPort. When called from
                // RequestUsbErrorFail, the code set after this call replaces whatever is set here.
                if (OpenBySerialNumber(_serialNumber) != FTDI.FT_STATUS.FT_OK)
                {
                    TerminateUsbPort();
                    return;
                }

                _errorCode = UsbErrorNone;
            }
        }

        /// <summary>
        /// Returns with a boolean value if an error was set
        /// </summary>
        /// <returns><see cref="bool"> com error</see></returns>
        public bool IsComError()
        {
            var boolErrorStatus = _errorCode != UsbErrorNone;
            return boolErrorStatus;
        }

        /// <summary>
        /// Increment and check the global error counter
        /// </summary>
        /// <remarks>
        /// returns false and sets a frame error if after increment the counter exceeds the maximum error count
        /// </remarks>
        /// <returns><see cref="bool"> Counter still within the limit</see></returns>
        private bool IncFail()
        {
            // Pre-increment with >: failures 1 to 8 in a row return true, and the 9th and every
            // later one set UsbErrorFrame and return false.
            if (++_failCount > ComMaxError)
            {
                _errorCode = UsbErrorFrame;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only with a boolean

        /// </summary>
        /// <param name="bResult">Last request status</param>
        /// <returns><see cref="bool"> Status response</see></returns>
        /// <remarks>
        /// Calls more subfunctions to update global counter variable<see cref="IncFail">. If the condition is not okay a specific response is called</see><see cref="RequestUsbErrorFail">IsComError()</see>
        /// </remarks>
        public bool CheckCom(bool bResult)
        {
            // Call once per transaction. Any success clears the run of failures and the error
            // code.
            var bTmpErrorFlag = true;
            _totalFrames++;
            if (!bResult)
            {
                _totalErrors++;
                bTmpErrorFlag = IncFail();
                if (!bTmpErrorFlag)
                {
                    // Runs on every failure past the limit, so each one triggers another port
                    // recovery. It also replaces UsbErrorFrame, so IsComError can be false after
                    // CheckCom returned false.
                    RequestUsbErrorFail();
                }
            }
            else
            {
                ResetComErrors();
            }

            return bTmpErrorFlag;
        }

        /// <summary>
        /// Resets a global error status to zero / none
        /// </summary>
        protected void ResetComErrors()
        {
            // The lifetime totals and _ftLastStatus are left untouched.
            _failCount = 0;
            _errorCode = UsbErrorNone;
        }

        /// <summary>
        /// Gets the internal counter TotalErrors
        /// </summary>
        /// <returns><see cref="long">Count of usb-io errors</see></returns>
        public long GetTotalFrameErrors()
        {
            return _totalErrors;
        }

        /// <summary>
        /// Gets the internal counter TotalFrames
        /// </summary>
        /// <returns><see cref="long">Count of usb-io access</see></returns>
        public long GetTotalFrames()
        {
            return _totalFrames;
        }

        /// <summary>
        /// Gets the internal counter TotalInterrupts
        /// </summary>
        /// <returns><see cref="long">Count of "cable reload" actions</see></returns>
        public long GetTotalInterrupts()
        {
            return _totalInterrupts;
        }

        /// <summary>
        /// Gets the current error status code
        /// </summary>
        /// <returns><see cref="uint">Error code</see></returns>
        public uint GetCommunicationErrorCode()
        {
            return _errorCode;
        }
    }
}
