namespace Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow
{
    /// <summary>
    /// Workflow header (shown in HeaderCenterRegion; DataContext is the ReworkWorkflowViewModel).
    /// </summary>
    public partial class WorkflowHeaderView
    {
        public WorkflowHeaderView()
        {
            InitializeComponent();
        }
    }
}
