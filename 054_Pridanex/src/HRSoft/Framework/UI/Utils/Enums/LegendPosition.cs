/*
 * Lists the four corners where a chart legend can be placed.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    public enum LegendPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
