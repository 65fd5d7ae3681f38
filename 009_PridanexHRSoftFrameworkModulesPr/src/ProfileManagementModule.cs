using System;
using System.Windows;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.View;
using Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.View;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI
{
    /// <summary>
    /// Prism module that adds the profile screen at startup.
    /// </summary>
    public class ProfileManagementModule : IModule
    {
        #region Fields
        private readonly IUnityContainer _container;
        private readonly IModuleNavigationService _moduleNavigationService;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors and Destructors
        public ProfileManagementModule(IUnityContainer container, IModuleNavigationService moduleNavigationService)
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
                Logger.Debug("Initializing ProfileManagementModule.");
            }
            // Without a localization service the texts of this module, the module name included,
            // stay unregistered.
            _container.TryResolve<ILocalizationService>()?.RegisterLocalizationManager(Properties.Resources.ResourceManager);

            // The dialogs of the screen show the loading overlay by this name.
            _container.RegisterType(typeof(object), typeof(LoadingView), nameof(LoadingView), new TransientLifetimeManager());

            // The templates of the screen's dialogs (new profile from a template, assign users).
            _container.TryResolve<IResourceService>()?.AddResourceDictionary(new Uri("pack://application:,,,/Pridanex.HRSoft.Framework.Modules.ProfileManagement.UI;component/Resources/DataTemplates.xaml"));

            // Only users with the profile management permission see the screen.
            _moduleNavigationService.RegisterEntryPoint("ProfileManagement_ModuleName", "MainRegion", "Group1", typeof(ManagementViewModel), typeof(ManagementView), Application.Current?.TryFindResource("ProfileIcon"), PridanexPermissionName.ProfileManagement.ToString());
        }
        #endregion
    }
}
