/*
 * Byte-backed error sources numbered 0 to 5 in sequence; these values are not the HR550BoardTypes
 * codes.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexErrorSourceType : byte
    {
        ControlBoard,
        PowerBoard,
        TopHeater,
        BottomHeater,
        HrSoft,
        MotionControl
    }
}
