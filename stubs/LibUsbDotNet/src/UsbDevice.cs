// Stands in for LibUsbDotNet's UsbDevice: every device asked for is present and echoes on its read endpoint what was written to it (loopback).
using System.Collections.Generic;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        private static readonly List<UsbDevice> OpenDevices = new List<UsbDevice>();

        public abstract bool IsOpen { get; }

        public static UsbDevice OpenUsbDevice(UsbDeviceFinder usbDeviceFinder)
        {
            var device = new LoopbackUsbDevice(usbDeviceFinder.Vid, usbDeviceFinder.Pid);
            lock (OpenDevices)
            {
                OpenDevices.Add(device);
            }

            return device;
        }

        /// <summary>
        /// Closes every device that is still open.
        /// </summary>
        public static void Exit()
        {
            List<UsbDevice> devices;
            lock (OpenDevices)
            {
                devices = new List<UsbDevice>(OpenDevices);
            }

            foreach (var device in devices)
            {
                device.Close();
            }
        }

        public virtual bool Close()
        {
            lock (OpenDevices)
            {
                OpenDevices.Remove(this);
            }

            return true;
        }

        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);

        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
    }
}
