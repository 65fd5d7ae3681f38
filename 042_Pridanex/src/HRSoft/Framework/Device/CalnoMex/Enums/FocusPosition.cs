/*
 * Names three focus positions numbered 1 to 3; the default value 0 matches none of them.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    public enum FocusPosition
    {
        Near = 1,
        Middle = 2,
        Far = 3
    }
}
