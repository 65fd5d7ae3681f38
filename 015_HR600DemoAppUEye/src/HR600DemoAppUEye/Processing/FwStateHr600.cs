using Pridanex.Modbus.Devices.Constants;

namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Device modes of the HR600 firmware as the Engine reads them from Hr600Status (the mode the
    /// business layer receives from the unit, numbered as in VirtualHr600Constants).
    /// </summary>
    public static class FwStateHr600
    {
        public enum State
        {
            /// <summary>Solder process started.</summary>
            StartProcessingOk = VirtualHr600Constants.MODE_SOLDER,
            /// <summary>Desolder process started.</summary>
            DeStartProcessingOk = VirtualHr600Constants.MODE_DESOLDER,
            /// <summary>Desolder process ended, the unit is back in standby.</summary>
            DeStartOk = VirtualHr600Constants.MODE_STANDBY,
            /// <summary>Solder process broken off; the target can be confirmed again.</summary>
            StartOk = VirtualHr600Constants.MODE_SOLDER_BREAK,
            /// <summary>Solder process stopped at its end temperature.</summary>
            TempReached = VirtualHr600Constants.MODE_SOLDER_STOP,
            /// <summary>Solder process finished, the unit is back in standby.</summary>
            SoldStartOk = VirtualHr600Constants.MODE_STANDBY,
            /// <summary>Heating head moved up and closed.</summary>
            ClosedHead = VirtualHr600Constants.MODE_MOTOR_UP
        }
    }
}
