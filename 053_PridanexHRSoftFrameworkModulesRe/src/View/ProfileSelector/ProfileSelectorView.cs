namespace Pridanex.HRSoft.Framework.Modules.Rework.View.ProfileSelector
{
    using System.Windows.Controls;

    /// <summary>
    /// Profile selection screen of the rework module (shown in ModuleMainRegion).
    /// </summary>
    public class ProfileSelectorView : UserControl
    {
    }
}
