/*
 * Hooks user management into the Prism shell when the module loader calls Initialize. The
 * constructor stores the Unity container and navigation service and rejects null for either.
 * Initialize always registers the user view model, then only adds the data templates and a
 * navigation entry point when a resource service can be resolved. Localization is optional and
 * decides whether that entry point gets a category key.
 */
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI.View;
using Pridanex.HRSoft.Framework.Modules.UserManagement.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using System;
using System.Reflection;
using System.Windows;

namespace Pridanex.HRSoft.Framework.Modules.UserManagement.UI
{
    public class UserManagementModule : IModule
    {
        #region Fields
        private readonly IUnityContainer _container;
        private readonly IModuleNavigationService _moduleNavigationService;
        /// <summary>
        /// The logger is named after the declaring type, found by reflection.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors and Destructors
        public UserManagementModule(IUnityContainer container, IModuleNavigationService moduleNavigationService)
        {
            // Both dependencies are required, so construction fails fast with
            // ArgumentNullException instead of failing later in Initialize.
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
                Logger.Debug("Initializing UserManagementModule.");
            }
            // TryResolve is used so that a missing service leaves a null to be checked, not an
            // exception.
            var localizationservice = _container.TryResolve<ILocalizationService>();
            var resourceService = _container.TryResolve<IResourceService>();
            // The view model is keyed by name as object with a transient lifetime, so each resolve
            // by that name builds a new instance.
            _container.RegisterType(typeof(object), typeof(UserViewModel), "UserViewModel", new TransientLifetimeManager());

            if (resourceService != null)
            {
                resourceService.AddResourceDictionary(new Uri("pack://application:,,,/Pridanex.GarbeVia.Framework.Modules.UserManagement.UI;component/Resources/DataTemplates.xaml"));
                // This stays empty when no localization service resolves, so the entry point is
                // then registered with an empty category.
                var categoryKey = string.Empty;

                if (localizationservice != null)
                {
                    localizationservice.RegisterLocalizationManager(Properties.Resources.ResourceManager);

                    categoryKey = "UserManagement_ModuleName";
                }

                // TryFindResource gives null when no "UsersIcon" resource exists, so the entry
                // point may carry no icon.
                _moduleNavigationService?.RegisterEntryPoint(categoryKey, "MainRegion", "Group2", typeof(UserViewModel), typeof(UserView), Application.Current.TryFindResource("UsersIcon"), "NoPermission");
            }
        }
        #endregion
    }
}
