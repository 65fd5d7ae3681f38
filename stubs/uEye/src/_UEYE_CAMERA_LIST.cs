// Stands in for the uEye API's UEYE_CAMERA_LIST: Count, followed in the same memory by Count camera entries.
using System.Runtime.InteropServices;

/// <summary>
/// Lives in memory the caller allocates for Count entries: 4 bytes plus Count times
/// sizeof(_UEYE_CAMERA_INFO). List points at the first entry.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct _UEYE_CAMERA_LIST
{
    public uint Count;
    private _UEYE_CAMERA_INFO _first;

    public _UEYE_CAMERA_INFO* List
    {
        get
        {
            fixed (_UEYE_CAMERA_INFO* first = &_first)
            {
                return first;
            }
        }
    }
}
