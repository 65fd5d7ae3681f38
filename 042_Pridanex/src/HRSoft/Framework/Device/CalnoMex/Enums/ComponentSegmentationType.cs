/*
 * Lists component segmentation modes valued 1 to 6; the default value 0 matches no member.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    public enum ComponentSegmentationType
    {
        StandardSeg = 1,
        CircularPinsSeg = 2,
        AutoSeg = 3,
        CustomSeg = 4,
        SmallPitchSeg = 5,
        SmallComponentsSeg01005 = 6
    }
}
