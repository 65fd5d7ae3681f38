// Stands in for LibUsbDotNet's ErrorCode (the result of a USB transfer).
namespace LibUsbDotNet.Main
{
    public enum ErrorCode
    {
        Success = 0,
        IoTimedOut = -1,
        IoCancelled = -2,
    }
}
