// Stands in for Measurement Computing's DAQFlex DeviceNameFormat (the form of the names GetDeviceNames lists).
namespace MeasurementComputing.DAQFlex
{
    public enum DeviceNameFormat
    {
        NameOnly,
    }
}
