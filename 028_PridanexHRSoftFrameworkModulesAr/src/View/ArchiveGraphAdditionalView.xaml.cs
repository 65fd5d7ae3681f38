namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.View
{
    /// <summary>
    /// Side panel of the chart: solder/desolder choice, CSV export and close, bound to ArchiveGraphAdditionalViewModel.
    /// </summary>
    public partial class ArchiveGraphAdditionalView
    {
        public ArchiveGraphAdditionalView()
        {
            InitializeComponent();
        }
    }
}
