/*
 * Empty view model with only a parameterless constructor and no state.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork
{
    public class FinishedReworkSuccessfulViewModel
    {
        public FinishedReworkSuccessfulViewModel()
        {
        }
    }
}
