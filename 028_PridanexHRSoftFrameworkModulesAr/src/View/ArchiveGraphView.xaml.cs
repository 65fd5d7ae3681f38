namespace Pridanex.HRSoft.Framework.Modules.Archive.UI.View
{
    /// <summary>
    /// The recorded curves of one archive entry, bound to ArchiveGraphViewModel; the chart itself is the TemperatureProfile view model.
    /// </summary>
    public partial class ArchiveGraphView
    {
        public ArchiveGraphView()
        {
            InitializeComponent();
        }
    }
}
