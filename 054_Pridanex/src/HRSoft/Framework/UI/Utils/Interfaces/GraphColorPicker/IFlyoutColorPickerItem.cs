/*
 * Interface for an item that exposes settable content for a flyout.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Interfaces.GraphColorPicker
{
    public interface IFlyoutColorPickerItem
    {
        object FlyoutContent { get; set; }
    }
}
