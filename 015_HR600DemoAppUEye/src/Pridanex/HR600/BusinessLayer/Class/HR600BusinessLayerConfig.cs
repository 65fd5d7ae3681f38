/*
 * Constants for the actions of the HR600 communication thread, each equal to the number of a
 * ModbusCommands member, so an action can be passed around as a plain int. Being const, each value
 * is fixed when code using it is compiled; code in other assemblies keeps the old number until it
 * is rebuilt against a renumbered ModbusCommands.
 */
using Pridanex.HR600.BusinessLayer.Enums;

namespace Pridanex.HR600.BusinessLayer.Class
{
    /// <summary>
    /// Actions of the HR600 communication thread. Each one is the number of the ModbusCommands
    /// member that ModBusBase queues for it.
    /// </summary>
    public static class HR600BusinessLayerConfig
    {
        /// <summary>
        /// The constant names do not always repeat the member names; the value is what counts.
        /// </summary>
        public const int THREAD_ACTION_READ_VERSION = (int)ModbusCommands.READ_FWVersion;
        public const int THREAD_ACTION_WRITE_SERIAL_NUMBER = (int)ModbusCommands.WRITE_SerNum;
        public const int THREAD_ACTION_READ_MEASURE = (int)ModbusCommands.READ_Measure;
        public const int THREAD_ACTION_WRITE_CAL_VALUE = (int)ModbusCommands.WRITE_Cal;
        /// <summary>
        /// READ_DATA reads the unit's state through ModbusCommands.READ_State.
        /// </summary>
        public const int THREAD_ACTION_READ_DATA = (int)ModbusCommands.READ_State;
        public const int THREAD_ACTION_WRITE_DEVICE_OPERATING_TIME = (int)ModbusCommands.WRITE_YearOperationTime;
        public const int THREAD_ACTION_WRITE_RADIATOR_OPERATING_TIME = (int)ModbusCommands.WRITE_RadiatorOperatingHours;
        /// <summary>
        /// WRITE_DEVICE_MODUS writes the device mode through WRITE_DeviceMode.
        /// </summary>
        public const int THREAD_ACTION_WRITE_DEVICE_MODUS = (int)ModbusCommands.WRITE_DeviceMode;
        public const int THREAD_ACTION_WRITE_HYBRID_FAN_SPEED = (int)ModbusCommands.WRITE_HybridFanSpeed;
        public const int THREAD_ACTION_WRITE_LIGHT1_BRIGHTNESS = (int)ModbusCommands.WRITE_Light1Brightness;
        public const int THREAD_ACTION_WRITE_LIGHT2_BRIGHTNESS = (int)ModbusCommands.WRITE_Light2Brightness;
        public const int THREAD_ACTION_WRITE_LIGHT_RPC_BRIGHTNESS = (int)ModbusCommands.WRITE_LightRpcBrightness;
        /// <summary>
        /// The head and pipette motor positions are two separate write actions.
        /// </summary>
        public const int THREAD_ACTION_WRITE_HEAD_MOTOR_POSITION = (int)ModbusCommands.WRITE_HeadMotorPosition;
        public const int THREAD_ACTION_WRITE_PIET_MOTOR_POSITION = (int)ModbusCommands.WRITE_PipMotorPosition;
        /// <summary>
        /// Each vacuum circuit has three actions: the plain one toggles, the _OFF and _ON ones
        /// switch to a fixed state.
        /// </summary>
        public const int THREAD_ACTION_WRITE_VAC0_STATE = (int)ModbusCommands.TOGGLE_Vac0State;
        public const int THREAD_ACTION_WRITE_VAC0_STATE_OFF = (int)ModbusCommands.SWITCHOFF_Vac0State;
        public const int THREAD_ACTION_WRITE_VAC0_STATE_ON = (int)ModbusCommands.SWITCHON_Vac0State;
        public const int THREAD_ACTION_WRITE_VAC1_STATE = (int)ModbusCommands.TOGGLE_Vac1State;
        public const int THREAD_ACTION_WRITE_VAC1_STATE_OFF = (int)ModbusCommands.SWITCHOFF_Vac1State;
        public const int THREAD_ACTION_WRITE_VAC1_STATE_ON = (int)ModbusCommands.SWITCHON_Vac1State;
        /// <summary>
        /// The laser has only a toggle action, no fixed on or off.
        /// </summary>
        public const int THREAD_ACTION_WRITE_LASER_STATE = (int)ModbusCommands.TOGGLE_Laser;
        /// <summary>
        /// Air cooling has the same toggle, off and on trio as the vacuum circuits.
        /// </summary>
        public const int THREAD_ACTION_WRITE_AIR_COOL = (int)ModbusCommands.TOGGLE_AirCool;
        public const int THREAD_ACTION_WRITE_AIR_COOL_OFF = (int)ModbusCommands.SWITCHOFF_AirCool;
        public const int THREAD_ACTION_WRITE_AIR_COOL_ON = (int)ModbusCommands.SWITCHON_AirCool;
        /// <summary>
        /// The USTR and OSTR block actions toggle, through TOGGLE_SUSTR and TOGGLE_SOSTR.
        /// </summary>
        public const int THREAD_ACTION_WRITE_USTR_BLOCK = (int)ModbusCommands.TOGGLE_SUSTR;
        public const int THREAD_ACTION_WRITE_OSTR_BLOCK = (int)ModbusCommands.TOGGLE_SOSTR;
        public const int THREAD_ACTION_WRITE_FAN = (int)ModbusCommands.TOGGLE_SFAN;
        /// <summary>
        /// The two FAN_ON actions use SWITCH_ members rather than TOGGLE_ ones.
        /// </summary>
        public const int THREAD_ACTION_WRITE_FAN_ON = (int)ModbusCommands.SWITCH_FAN;
        public const int THREAD_ACTION_WRITE_AIR_COOL_FAN_ON = (int)ModbusCommands.SWITCH_FAN_AIRCOOL;
        public const int THREAD_ACTION_WRITE_BUZZER_BEEP = (int)ModbusCommands.BEEP_Buzzer;
        /// <summary>
        /// The event register and the parameters are read through their own commands, and the
        /// parameters written back through WRITE_Parameter.
        /// </summary>
        public const int THREAD_ACTION_READ_EVENTS = (int)ModbusCommands.READ_Eventregister;
        public const int THREAD_ACTION_READ_PARAMETERS = (int)ModbusCommands.READ_Parameter;
        public const int THREAD_ACTION_WRITE_PARAMETERS = (int)ModbusCommands.WRITE_Parameter;
        /// <summary>
        /// Solder start, desolder start and break each map to their own process-zone command.
        /// </summary>
        public const int THREAD_ACTION_WRITE_START_SOLDER = (int)ModbusCommands.START_ProcessZone;
        public const int THREAD_ACTION_WRITE_START_DESOLDER = (int)ModbusCommands.START_DesolderProcessZone;
        public const int THREAD_ACTION_WRITE_BREAK_SOLDER = (int)ModbusCommands.BREAK_ProcessZone;
        /// <summary>
        /// The calibration and diagnose buffers each have a read and a write action.
        /// </summary>
        public const int THREAD_ACTION_READ_CALIBRATION_BUFFER = (int)ModbusCommands.READ_CalibrationData;
        public const int THREAD_ACTION_WRITE_CALIBRATION_BUFFER = (int)ModbusCommands.WRITE_CalibrationData;
        public const int THREAD_ACTION_READ_DIAGNOSE_BUFFER = (int)ModbusCommands.READ_Diagnose;
        public const int THREAD_ACTION_WRITE_DIAGNOSE_BUFFER = (int)ModbusCommands.WRITE_Diagnose;
        /// <summary>
        /// The boost buffer has only a read action.
        /// </summary>
        public const int THREAD_ACTION_READ_BOOST_BUFFER = (int)ModbusCommands.READ_Boostbuffer;
    }
}
