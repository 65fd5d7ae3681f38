namespace Pridanex.Modbus.Devices.Helper
{
    using Pridanex.Modbus.Devices.Constants;

    /// <summary>
    /// Device modes of the simulated HR600 as they are written to and read from register 5.
    /// Where the HR600 has the mode, the member takes its number from VirtualHr600Constants, so
    /// the program reads the simulated mode like the device's (3 Standby, 6 Solder, 100/110 start).
    /// The measure and bake modes have no HR600 number and lie above the firmware modes.
    /// </summary>
    public enum DevMode
    {
        Standby = VirtualHr600Constants.MODE_STANDBY,
        Solder = VirtualHr600Constants.MODE_SOLDER,
        Heating = VirtualHr600Constants.MODE_START_SOLDER,
        HeatingDesolder = VirtualHr600Constants.MODE_START_DESOLDER,
        MessureTipTemp = VirtualHr600Constants.CHECK_PIP_UP + 1,
        BakeProfil,
        BakeOszilProfil
    }
}
