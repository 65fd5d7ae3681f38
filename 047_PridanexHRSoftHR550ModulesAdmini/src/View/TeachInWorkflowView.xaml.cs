namespace Pridanex.HRSoft.HR550.Modules.Administration.View
{
    /// <summary>
    /// The teach-in workflow, bound to TeachInWorkflowHr550ViewModel: the current state's step (templates in Resources/DataTemplates.xaml) and the workflow commands.
    /// </summary>
    public partial class TeachInWorkflowView
    {
        public TeachInWorkflowView()
        {
            InitializeComponent();
        }
    }
}
