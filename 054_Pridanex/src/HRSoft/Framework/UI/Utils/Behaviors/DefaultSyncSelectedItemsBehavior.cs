namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Default Sync Selected items behavior.
    /// </summary>
    public class DefaultSyncSelectedItemsBehavior : BaseSyncSelectedItemsBehavior<Selector>
    {
    }
}
