/*
 * Lists twelve popup placements, one for each side plus two corner variants per side, and a None
 * value.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    public enum CustomPopupPlacementMode
    {
        Bottom,
        BottomLeft,
        BottomRight,
        Top,
        TopLeft,
        TopRight,
        Right,
        RightTop,
        RightBottom,
        Left,
        LeftTop,
        LeftBottom,
        None
    }
}
