namespace Pridanex.HR600.BusinessLayer.Enums
{
    /// <summary>
    /// Commands ModBusBase queues for the HR600 communication thread; the number is the action of
    /// the queue element, which HrComThread dispatches by the matching
    /// HR600BusinessLayerConfig.THREAD_ACTION_* value.
    /// </summary>
    public enum ModbusCommands
    {
        READ_FWVersion = 1,
        WRITE_SerNum,
        READ_Measure,
        WRITE_Cal,
        READ_State,
        WRITE_YearOperationTime,
        WRITE_RadiatorOperatingHours,
        WRITE_DeviceMode,
        WRITE_HybridFanSpeed,
        WRITE_Light1Brightness,
        WRITE_Light2Brightness,
        WRITE_LightRpcBrightness,
        WRITE_HeadMotorPosition,
        WRITE_PipMotorPosition,
        TOGGLE_Vac0State,
        SWITCHOFF_Vac0State,
        SWITCHON_Vac0State,
        TOGGLE_Vac1State,
        SWITCHOFF_Vac1State,
        SWITCHON_Vac1State,
        TOGGLE_Laser,
        TOGGLE_AirCool,
        SWITCHOFF_AirCool,
        SWITCHON_AirCool,
        TOGGLE_SUSTR,
        TOGGLE_SOSTR,
        TOGGLE_SFAN,
        SWITCH_FAN,
        SWITCH_FAN_AIRCOOL,
        BEEP_Buzzer,
        READ_Eventregister,
        READ_Parameter,
        WRITE_Parameter,
        START_ProcessZone,
        START_DesolderProcessZone,
        BREAK_ProcessZone,
        READ_CalibrationData,
        WRITE_CalibrationData,
        READ_Diagnose,
        WRITE_Diagnose,
        READ_Boostbuffer
    }
}
