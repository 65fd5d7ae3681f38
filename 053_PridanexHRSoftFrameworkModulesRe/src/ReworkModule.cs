using System;
using System.Windows;
using Pridanex.HRSoft.Framework.Modules.Rework.Factories;
using Pridanex.HRSoft.Framework.Modules.Rework.View;
using Pridanex.HRSoft.Framework.Modules.Rework.View.ProfileSelector;
using Pridanex.HRSoft.Framework.Modules.Rework.View.Workflow;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.View;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Modules.Rework
{
    /// <summary>
    /// Prism module that adds the rework screen at startup.
    /// </summary>
    public class ReworkModule : IModule
    {
        #region Fields
        private readonly IUnityContainer _container;
        private readonly IModuleNavigationService _moduleNavigationService;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors and Destructors
        public ReworkModule(IUnityContainer container, IModuleNavigationService moduleNavigationService)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container", "Unity container must not be null!");
            }
            if (moduleNavigationService == null)
            {
                throw new ArgumentNullException("moduleNavigationService", "module navigation service must not be null!");
            }
            _container = container;
            _moduleNavigationService = moduleNavigationService;
        }
        #endregion

        #region Interface: IModule

        /// <summary>
        /// Notifies the module that it has be initialized.
        /// </summary>
        public void Initialize()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing ReworkModule.");
            }

            // One factory, so all workflow steps share its side bar.
            _container.RegisterType<IWorkflowStepFactory, WorkflowStepFactory>(new ContainerControlledLifetimeManager());

            // The views the screen navigates to, under the names it navigates by.
            _container.RegisterType(typeof(object), typeof(ProfileSelectorView), nameof(ProfileSelectorView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(WorkflowView), nameof(WorkflowView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(WorkflowHeaderView), nameof(WorkflowHeaderView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(LoadingView), nameof(LoadingView), new TransientLifetimeManager());

            _container.TryResolve<ILocalizationService>()?.RegisterLocalizationManager(Properties.Resources.ResourceManager);

            // ReworkView hosts the ModuleMainRegion that ReworkViewModel fills with the profile
            // selector and the workflow.
            _moduleNavigationService.RegisterEntryPoint("Rework_ModuleName", "MainRegion", "Group1", typeof(ReworkViewModel), typeof(ReworkView), Application.Current?.TryFindResource("ReworkIcon"));
        }
        #endregion
    }
}
