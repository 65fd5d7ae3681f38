/*
 * Names the numeric error codes reported by the motor controller, so raw code values can be cast
 * to named members. Codes are grouped by hex range: general and EEPROM errors below 0x100, then
 * parser, command, XMOS, motor, IO and movement ranges. Most entries in a range are built as a
 * base value plus an offset.
 */
namespace Pridanex.HRSoft.Framework.Device.MotionControl.Enums
{
    /// <summary>
    /// Contains error codes of the motor controller
    /// </summary>
    public enum PironexErrorType
    {
        ERR_NO_ERROR = 0x000,
        ERR_OOM = 0x001,
        ERR_UNEXPECTED = 0x002,
        ERR_EEPROM_IF = 0x010,
        ERR_EEPROM_SCRC = 0x011,
        ERR_EEPROM_OUTOFDATE = 0x012,
        ERR_SETTINGS_CRITICAL = 0x013,
        ERR_INIT_FAILED = 0x014,
        /// <summary>
        /// Base of the parser range, to which the following entries add offsets, so ERR_CRC is
        /// 0x100 + 0x04 = 0x104. Changing this value shifts every code derived from it.
        /// </summary>
        ERR_PARSER = 0x100,
        ERR_SEQID = ERR_PARSER + 0x01,
        ERR_TYPE = ERR_PARSER + 0x02,
        ERR_TARGET = ERR_PARSER + 0x03,
        ERR_CRC = ERR_PARSER + 0x04,
        ERR_EOL = ERR_PARSER + 0x05,
        ERR_BUF_OF = ERR_PARSER + 0x06,
        ERR_NO_BUFFER = ERR_PARSER + 0x10,
        /// <summary>
        /// Follows the same base-plus-offset scheme, so ERR_CMD_PARAM_RANGE resolves to 0x200 +
        /// 0x05 = 0x205.
        /// </summary>
        ERR_CMD = 0x200,
        ERR_CMD_UNKNOWN_TYPE = ERR_CMD + 0x01,
        ERR_CMD_UNKNOWN_CMD = ERR_CMD + 0x02,
        ERR_CMD_UNKNOWN_TARGET = ERR_CMD + 0x03,
        ERR_CMD_PARAM = ERR_CMD + 0x04,
        ERR_CMD_PARAM_RANGE = ERR_CMD + 0x05,
        ERR_CMD_READONLY = ERR_CMD + 0x06,
        ERR_CMD_WRITEONLY = ERR_CMD + 0x07,
        ERR_CMD_NOT_IMPLEMENTED = ERR_CMD + 0x10,
        ERR_CMD_PARAM_NOT_IMPLEMENTED = ERR_CMD + 0x11,
        ERR_CMD_RESULT_TOO_LONG = ERR_CMD + 0x20,
        ERR_CMD_RESULT_ERROR = ERR_CMD + 0x21,
        ERR_CMD_SET_EMPTY = ERR_CMD + 0x30,
        ERR_XMOS = 0x600,
        ERR_XMOS_COM = ERR_XMOS + 0x01,
        ERR_XMOS_UNEXPECTED_STATE = ERR_XMOS + 0x02,
        ERR_XMOS_INIT = ERR_XMOS + 0x03,
        ERR_XMOS_CRIT_RESET = ERR_XMOS + 0x10,
        ERR_XMOS_ERROR_STATE = ERR_XMOS + 0x20,
        ERR_XMOS_UNDEF_STATE = ERR_XMOS + 0x21,
        ERR_XMOS_NOT_POWERED = ERR_XMOS + 0x22,
        ERR_XMOS_IN_INIT = ERR_XMOS + 0x23,
        ERR_MOTOR = 0x700,
        ERR_MOTOR_NO_ANSWER = ERR_MOTOR + 0x01,
        ERR_MOTOR_OT = ERR_MOTOR + 0x02,
        ERR_MOTOR_SHORT = ERR_MOTOR + 0x03,
        ERR_MOTOR_BUSY = ERR_MOTOR + 0x04,
        ERR_MOTOR_NC = ERR_MOTOR + 0x05,
        ERR_IO = 0x800,
        ERR_IO_PORT_UNDEFINED = ERR_IO + 0x10,
        /// <summary>
        /// Movement codes from here on are literal values rather than offsets from a base member.
        /// </summary>
        ERR_MOVE_LS_MAX_DIST = 0x901,
        ERR_MOVE_STOPPED_BY_CMD = 0x910,
        ERR_MOVE_STOPPED_BY_LS = 0x911,
        ERR_MOVE_STOPPED_UNEXPECTED = 0x912,
        ERR_MOVE_STOPPED_STEPLOSS = 0x913,
        ERR_MOVE_STOPPED_RELEASE_IO = 0x914,
        ERR_MOVE_NOT_REFERENCED = 0x920,
        ERR_MOVE_NOT_RELEASED = 0x921,
        ERR_MOVE_LS_BOTH_ACTIVE = 0x922,
        /// <summary>
        /// These two break the ERR_ naming but continue the 0x92x movement sequence as the codes
        /// 0x923 and 0x924.
        /// </summary>
        MotorSettingsNotReady = 0x923,
        LimitSwitchAlreadyActive = 0x924
    }
}
