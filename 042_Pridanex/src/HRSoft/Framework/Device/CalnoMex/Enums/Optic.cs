/*
 * Names three optic selections numbered 1 to 3; the default value 0 is unnamed.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    public enum Optic
    {
        TeleOptic = 1,
        WideAngleOptic = 2,
        Blue = 3
    }
}
