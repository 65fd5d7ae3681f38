// Stands in for LibUsbDotNet's UsbEndpointReader (the IN endpoint of the loopback device).
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public class UsbEndpointReader
    {
        private readonly LoopbackUsbDevice _device;

        internal UsbEndpointReader(LoopbackUsbDevice device)
        {
            _device = device;
        }

        public ErrorCode SubmitAsyncTransfer(byte[] buffer, int offset, int length, int timeout, out UsbTransfer transferContext)
        {
            transferContext = _device.SubmitRead(buffer, offset, length, timeout);
            return ErrorCode.Success;
        }
    }
}
