// Stands in for the uEye API's UEYE_CAMERA_INFO (one entry of the camera list).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public unsafe struct _UEYE_CAMERA_INFO
{
    public int CameraID;
    public fixed sbyte Model[16];
}
