namespace Pridanex.Modbus.Devices.Helper
{
    using Pridanex.Modbus.Devices.Constants;

    /// <summary>
    /// Error codes the simulated HR600 reports in the high half of register 5, next to the
    /// firmware error modes (VirtualHr600Constants.MODE_ERROR_*, MODE_NOERROR).
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// A running process was switched to measuring or standby without being broken off.
        /// </summary>
        ProcessNotCanceledProperly = VirtualHr600Constants.MODE_NOERROR + 1
    }
}
