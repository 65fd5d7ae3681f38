// Stands in for FTDI's FTD2XX_NET driver wrapper: a machine with no FTDI device attached (the list is empty, open reports FT_DEVICE_NOT_FOUND).
namespace FTD2XX_NET
{
    /// <summary>
    /// One FTDI handle. No device is ever attached here, so the device list is empty, opening by
    /// serial number fails with FT_DEVICE_NOT_FOUND and every call that needs an open handle
    /// returns FT_INVALID_HANDLE, as the D2XX driver does for a handle that was never opened.
    /// </summary>
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_INSUFFICIENT_RESOURCES = 5,
            FT_INVALID_PARAMETER = 6,
            FT_INVALID_BAUD_RATE = 7,
        }

        public enum FT_DEVICE
        {
            FT_DEVICE_UNKNOWN = 3,
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 0x01;
            public const byte FT_PURGE_TX = 0x02;
        }

        public class FT_DEVICE_INFO_NODE
        {
            public FT_DEVICE Type;
            public string SerialNumber;
            public string Description;
        }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = 0;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills one node per attached device, so with none attached the list stays as it is.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            return devicelist == null ? FT_STATUS.FT_INVALID_PARAMETER : FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close()
        {
            return HandleStatus();
        }

        public FT_STATUS ResetDevice()
        {
            return HandleStatus();
        }

        public FT_STATUS ResetPort()
        {
            return HandleStatus();
        }

        public FT_STATUS CyclePort()
        {
            return HandleStatus();
        }

        public FT_STATUS Reload(ushort VendorID, ushort ProductID)
        {
            return HandleStatus();
        }

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout)
        {
            return HandleStatus();
        }

        public FT_STATUS SetBaudRate(uint BaudRate)
        {
            return HandleStatus();
        }

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            return HandleStatus();
        }

        public FT_STATUS SetFlowControl(ushort FlowControl, byte Xon, byte Xoff)
        {
            return HandleStatus();
        }

        public FT_STATUS Purge(uint purgemask)
        {
            return HandleStatus();
        }

        public FT_STATUS GetRxBytesAvailable(ref uint RxQueue)
        {
            RxQueue = 0;
            return HandleStatus();
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            return HandleStatus();
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            return HandleStatus();
        }

        /// <summary>
        /// No open can succeed, so this handle never refers to a device.
        /// </summary>
        private static FT_STATUS HandleStatus()
        {
            return FT_STATUS.FT_INVALID_HANDLE;
        }
    }
}
