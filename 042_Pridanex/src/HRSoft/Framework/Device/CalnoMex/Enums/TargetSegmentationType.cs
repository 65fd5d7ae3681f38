/*
 * Unlike ComponentSegmentationType, it adds NoSeg and lacks SmallPitchSeg, so the names the two
 * enums share have different values.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    public enum TargetSegmentationType
    {
        NoSeg = 1,
        StandardSeg = 2,
        CircularPinsSeg = 3,
        AutoSeg = 4,
        CustomSeg = 5,
        SmallComponentsSeg01005 = 6
    }
}
