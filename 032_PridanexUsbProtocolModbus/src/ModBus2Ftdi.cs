/*
 * Public class that exposes FTDIModBus's protected constructor, so _closeCom starts false; the
 * parameterless constructor passes an empty serial number.
 */
using Pridanex.Usb.Protocol.Modbus.MotBus;


namespace Pridanex.Usb.Protocol.Modbus
{
    public class ModBus2Ftdi : FTDIModBus
    {

        public ModBus2Ftdi() : base("")
        {
        }

        public ModBus2Ftdi(string serialNumber) : base(serialNumber)
        {
        }
    }
}
