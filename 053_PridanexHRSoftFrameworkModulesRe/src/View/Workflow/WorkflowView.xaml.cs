namespace Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow
{
    /// <summary>
    /// Rework workflow screen (shown in ModuleMainRegion; DataContext is the ReworkWorkflowViewModel).
    /// </summary>
    public partial class WorkflowView
    {
        public WorkflowView()
        {
            InitializeComponent();
        }
    }
}
