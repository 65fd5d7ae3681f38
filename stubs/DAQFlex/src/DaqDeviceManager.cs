// Stands in for Measurement Computing's DAQFlex DaqDeviceManager: one attached device that keeps the values its messages set.
using System;
using System.Collections.Generic;

namespace MeasurementComputing.DAQFlex
{
    /// <summary>
    /// Lists one device. Its values live here, not in the DaqDevice objects, so a value set
    /// through one created device is read back through any later one, as on the hardware.
    /// </summary>
    public static class DaqDeviceManager
    {
        private const string StandInDeviceName = "USB-DAQ";

        private static readonly Dictionary<string, string> DeviceValues =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static string[] GetDeviceNames(DeviceNameFormat format)
        {
            return new[] { StandInDeviceName };
        }

        public static DaqDevice CreateDevice(string deviceName)
        {
            if (!string.Equals(deviceName, StandInDeviceName, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("No DAQ device named '" + deviceName + "' is attached.", "deviceName");
            }

            return new DaqDevice(StandInDeviceName, DeviceValues);
        }

        public static void ReleaseDevice(DaqDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            device.Release();
        }
    }
}
