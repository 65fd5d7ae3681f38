/*
 * Names five motor positions, the four corners and the centre, numbered 1 to 5.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    public enum MotorPositionsOnGlasType
    {
        TopRight = 1,
        TopLeft = 2,
        Center = 3,
        BottomRight = 4,
        BottomLeft = 5
    }
}
