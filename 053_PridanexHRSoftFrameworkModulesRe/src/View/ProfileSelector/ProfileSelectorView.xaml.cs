namespace Pridanex.HRSoft.Framework.Modules.Rework.View.ProfileSelector
{
    /// <summary>
    /// Profile selection screen of the rework module (shown in ModuleMainRegion; DataContext is the
    /// ProfileSelectorViewModel).
    /// </summary>
    public partial class ProfileSelectorView
    {
        public ProfileSelectorView()
        {
            InitializeComponent();
        }
    }
}
