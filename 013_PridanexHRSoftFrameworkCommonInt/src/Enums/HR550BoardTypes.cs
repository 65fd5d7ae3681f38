/*
 * Board identifiers use sparse codes rather than a 0-based sequence, and the bottom heater (0x22)
 * sits below the heating head (0x23).
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum HR550BoardTypes
    {
        ControlBoard = 0x01,
        PowerBoard = 0x11,
        SatelliteHeatingHead = 0x23,
        SatelliteBottomHeater = 0x22
    }
}
