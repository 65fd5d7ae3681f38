namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.View
{
    /// <summary>
    /// The administration screen, bound to AdministrationViewModel: the option pages and the selected page's view (AdministrationContentRegion).
    /// </summary>
    public partial class AdministrationView
    {
        public AdministrationView()
        {
            InitializeComponent();
        }
    }
}
