namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.View
{
    /// <summary>
    /// Side panel of the archive list: the selected entry and its process steps, bound to ArchiveListAdditionalViewModel.
    /// </summary>
    public partial class ArchiveListAdditionalView
    {
        public ArchiveListAdditionalView()
        {
            InitializeComponent();
        }
    }
}
