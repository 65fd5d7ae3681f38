// Stands in for LibUsbDotNet's UsbEndpointWriter (the OUT endpoint of the loopback device).
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    public class UsbEndpointWriter
    {
        private readonly LoopbackUsbDevice _device;

        internal UsbEndpointWriter(LoopbackUsbDevice device)
        {
            _device = device;
        }

        public ErrorCode SubmitAsyncTransfer(byte[] buffer, int offset, int length, int timeout, out UsbTransfer transferContext)
        {
            transferContext = _device.SubmitWrite(buffer, offset, length);
            return ErrorCode.Success;
        }
    }
}
