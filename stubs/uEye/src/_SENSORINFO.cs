// Stands in for the uEye API's SENSORINFO (the sensor's full size).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public struct _SENSORINFO
{
    public uint MaxWidth;
    public uint MaxHeight;
}
