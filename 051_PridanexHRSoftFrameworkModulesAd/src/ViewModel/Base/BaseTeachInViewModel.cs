using System;
using System.Threading.Tasks;
using Microsoft.Practices.Prism.Regions;
using Pridanex.HRSoft.Framework.Common.Common.Base;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base
{
    /// <summary>
    /// Base for the device's teach-in workflow page. The device options page resolves the
    /// registered subclass from the container, calls OnNavigatedTo without a navigation context,
    /// starts the workflow, and disposes it when the workflow is cancelled.
    /// </summary>
    public abstract class BaseTeachInViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Releases what the workflow holds (subscriptions, manager handlers).
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Called with null by the device options page before the workflow starts.
        /// </summary>
        public abstract void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>
        /// Brings the device into the start condition and shows the teach-in workflow in
        /// AdministrationContentRegion.
        /// </summary>
        public abstract Task StartTeachInWorkflowAsync();
    }
}
