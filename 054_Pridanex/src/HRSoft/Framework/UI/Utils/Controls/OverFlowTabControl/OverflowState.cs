/*
 * Lists the three states an overflow tab control can be in.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.OverFlowTabControl
{
    public enum OverflowState
    {
        Normal,
        SelectOverflow,
        Selected
    }
}
