namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.View
{
    /// <summary>
    /// The archive screen, bound to ArchiveViewModel: hosts the list or chart (ArchiveMainRegion) and their side panel (ArchiveAdditionalRegion).
    /// </summary>
    public partial class ArchiveView
    {
        public ArchiveView()
        {
            InitializeComponent();
        }
    }
}
