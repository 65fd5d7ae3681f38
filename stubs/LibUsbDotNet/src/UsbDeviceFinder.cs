// Stands in for LibUsbDotNet's UsbDeviceFinder (selects a device by vendor and product ID).
namespace LibUsbDotNet.Main
{
    public class UsbDeviceFinder
    {
        public UsbDeviceFinder(int vid, int pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }
    }
}
