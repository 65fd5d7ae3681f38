namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.View
{
    /// <summary>
    /// The archive list: date range, search text and the archive entries, bound to ArchiveListViewModel.
    /// </summary>
    public partial class ArchiveListView
    {
        public ArchiveListView()
        {
            InitializeComponent();
        }
    }
}
