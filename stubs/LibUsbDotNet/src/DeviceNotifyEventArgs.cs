// Stands in for LibUsbDotNet's DeviceNotifyEventArgs (what a plug/unplug notification carries).
using System;

namespace LibUsbDotNet.DeviceNotify
{
    public class DeviceNotifyEventArgs : EventArgs
    {
        internal DeviceNotifyEventArgs()
        {
        }
    }
}
