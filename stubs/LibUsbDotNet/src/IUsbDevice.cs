// Stands in for LibUsbDotNet's IUsbDevice (a "whole" USB device whose configuration and interfaces are claimed directly).
namespace LibUsbDotNet
{
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);

        bool ClaimInterface(int interfaceID);

        bool ReleaseInterface(int interfaceID);
    }
}
