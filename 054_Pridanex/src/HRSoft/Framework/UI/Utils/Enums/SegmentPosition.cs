/*
 * Marks a segment as First, Center, Last, or None of these.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Enums
{
    public enum SegmentPosition
    {
        First,
        Center,
        Last,
        None
    }
}
