namespace Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow
{
    using System.Windows.Controls;

    /// <summary>
    /// Rework workflow screen (shown in ModuleMainRegion; DataContext is the ReworkWorkflowViewModel).
    /// </summary>
    public class WorkflowView : UserControl
    {
    }
}
