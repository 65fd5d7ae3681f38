namespace Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow
{
    using System.Windows.Controls;

    /// <summary>
    /// Workflow header (shown in HeaderCenterRegion; DataContext is the ReworkWorkflowViewModel).
    /// </summary>
    public class WorkflowHeaderView : UserControl
    {
    }
}
