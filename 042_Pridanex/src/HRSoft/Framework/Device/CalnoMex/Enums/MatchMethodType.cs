/*
 * Numbers six template-match methods 1 to 6, in an order unlike OpenCV's own method codes.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    public enum MatchMethodType
    {
        CCorr = 1,
        CCoeff = 2,
        CCoeffNormed = 3,
        CCorrNormed = 4,
        SqDiff = 5,
        SqDiffNormed = 6
    }
}
