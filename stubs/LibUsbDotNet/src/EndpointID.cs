// Stands in for LibUsbDotNet's ReadEndpointID and WriteEndpointID (the endpoint addresses of the loopback device).
namespace LibUsbDotNet.Main
{
    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81,
    }

    public enum WriteEndpointID : byte
    {
        Ep03 = 0x03,
    }
}
