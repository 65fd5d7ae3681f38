/*
 * Two window styles; Normal is the default of APWindow's WindowStyle.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    public enum CustomWindowStyle
    {
        Normal,
        Dialog
    }
}
