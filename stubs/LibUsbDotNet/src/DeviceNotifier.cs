// Stands in for LibUsbDotNet's DeviceNotifier: a plug/unplug notifier on a machine where no USB device is ever plugged or unplugged.
using System;

namespace LibUsbDotNet.DeviceNotify
{
    public static class DeviceNotifier
    {
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            return new StandInDeviceNotifier();
        }

        private sealed class StandInDeviceNotifier : IDeviceNotifier
        {
            public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;

            public bool Enabled { get; set; }
        }
    }
}
