/*
 * Serializable subclass of WideAngle that adds nothing, so it carries only PixelShift.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.ImageProcessing
{
    [System.Serializable]
    public class Tele : WideAngle
    {
    }
}
