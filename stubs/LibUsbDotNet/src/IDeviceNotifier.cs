// Stands in for LibUsbDotNet's IDeviceNotifier (raises OnDeviceNotify when a USB device is plugged or unplugged).
using System;

namespace LibUsbDotNet.DeviceNotify
{
    public interface IDeviceNotifier
    {
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

        bool Enabled { get; set; }
    }
}
