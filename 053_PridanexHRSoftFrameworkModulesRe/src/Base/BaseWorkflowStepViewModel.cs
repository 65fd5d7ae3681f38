/*
 * Abstract base for a workflow step view model. It holds the info sidebar view model and an
 * optional additional view model as change-notifying properties. Its Prism navigation hooks accept
 * every request and do nothing on arrival or departure, and subclasses must supply Dispose.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using System;

namespace Pridanex.HRSoft.Framework.Modules.Rework.Base
{
    public abstract class BaseWorkflowStepViewModel : BaseViewModel, INavigationAware, IDisposable
    {

        #region IDisposable
        public abstract void Dispose();
        #endregion

        #region Constructor

        /// <summary>
        /// The sidebar reference is stored as given. WorkflowStepFactory passes the same sidebar
        /// instance to every step it builds, so all of those steps share one sidebar.
        /// </summary>
        public BaseWorkflowStepViewModel(InfoSideBarArrangeViewModel sideBarViewModel)
        {
            InfoSideBarArrangeViewModel = sideBarViewModel;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Stays null until something assigns it, because nothing in this class creates one.
        /// </summary>
        BaseWorkflowStepAdditionalViewModel _additionalViewModel;
        public BaseWorkflowStepAdditionalViewModel AdditionalViewModel
        {
            get { return _additionalViewModel; }
            set { SetProperty(ref _additionalViewModel, value); }
        }

        InfoSideBarArrangeViewModel _infoSideBarArrangeViewModel;
        public InfoSideBarArrangeViewModel InfoSideBarArrangeViewModel
        {
            get { return _infoSideBarArrangeViewModel; }
            set { SetProperty(ref _infoSideBarArrangeViewModel, value); }
        }
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Accepts every request, so Prism may reuse a live step instance; override it to return
        /// false where a step must be built anew.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {

        }
        #endregion
    }
}
