namespace Pridanex.HRSoft.Framework.Modules.Rework.View
{
    /// <summary>
    /// Entry view of the rework module (shown in MainRegion; DataContext is the ReworkViewModel). It
    /// hosts ModuleMainRegion, where the view model shows the profile selector or the workflow.
    /// </summary>
    public partial class ReworkView
    {
        public ReworkView()
        {
            InitializeComponent();
        }
    }
}
