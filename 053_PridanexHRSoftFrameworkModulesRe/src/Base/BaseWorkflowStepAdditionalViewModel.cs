/*
 * Abstract base for the extra view model that a workflow step view model keeps in its
 * AdditionalViewModel property. It joins Prism navigation with defaults that accept every request
 * and do nothing, and each subclass must supply Dispose.
 */
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Microsoft.Practices.Prism.Regions;
using System;
using System.ComponentModel;

namespace Pridanex.HRSoft.Framework.Modules.Rework.Base
{
    public abstract class BaseWorkflowStepAdditionalViewModel : BaseViewModel, INavigationAware, IDisposable, INotifyPropertyChanged
    {
        #region IDisposable
        public abstract void Dispose();
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Returning true lets Prism reuse an existing instance for any navigation request;
        /// override it where a request should get a fresh instance.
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
