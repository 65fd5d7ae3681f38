namespace Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.View
{
    /// <summary>
    /// The profile screen (shown in MainRegion; DataContext is the ManagementViewModel).
    /// </summary>
    public partial class ManagementView
    {
        public ManagementView()
        {
            InitializeComponent();
        }
    }
}
