/*
 * Prism base for workflow step view models that always accepts reuse as a navigation target and
 * gives empty navigation hooks that subclasses may override.
 */
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base
{
    public class BaseWorkflowStepViewModel : BindableBase,
        INavigationAware
    {
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }
    }
}
