/*
 * Selects the target view, the component view or both, numbered 1 to 3.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    public enum VisionBoxView
    {
        VisionBoxViewTarget = 1,
        VisionBoxViewComponent = 2,
        VisionBoxViewBoth = 3
    }
}
