/*
 * Lists the four sides on which a flyout can be placed.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout
{
    public enum FlyoutPlacementMode
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
