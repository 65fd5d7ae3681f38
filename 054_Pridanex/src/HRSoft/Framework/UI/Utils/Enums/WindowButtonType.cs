/*
 * Names the four window buttons: close, minimize, maximize and restore.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    public enum WindowButtonType
    {
        Close,
        Minimize,
        Maximize,
        Restore
    }
}
