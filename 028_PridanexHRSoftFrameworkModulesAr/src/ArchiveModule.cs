using System;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Modules.Archive.UI.View;
using Pridanex.HRSoft.Framework.Modules.Archive.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Modules.Archive.UI
{
    /// <summary>
    /// Prism module that adds the archive screen at startup. The screen is built when its entry
    /// point is registered (the shell's MainRegion exists by then), so the modules that register its
    /// managers (archive business logic, device control) are initialised first.
    /// </summary>
    public class ArchiveModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IModuleNavigationService _moduleNavigationService;

        public ArchiveModule(IUnityContainer container, IModuleNavigationService moduleNavigationService)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container), "Unity container must not be null!");
            }
            if (moduleNavigationService == null)
            {
                throw new ArgumentNullException(nameof(moduleNavigationService), "module navigation service must not be null!");
            }
            _container = container;
            _moduleNavigationService = moduleNavigationService;
        }

        public void Initialize()
        {
            _container.RegisterType(typeof(object), typeof(ArchiveViewModel), nameof(ArchiveViewModel), new TransientLifetimeManager());

            // The views the archive navigates to by name; the view models hand their own instances
            // to the regions, these are the fallback of a navigation by name alone.
            _container.RegisterType(typeof(object), typeof(ArchiveListView), nameof(ArchiveListView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(ArchiveListAdditionalView), nameof(ArchiveListAdditionalView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(ArchiveGraphView), nameof(ArchiveGraphView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(ArchiveGraphAdditionalView), nameof(ArchiveGraphAdditionalView), new TransientLifetimeManager());

            _container.TryResolve<ILocalizationService>()?.RegisterLocalizationManager(Properties.Resources.ResourceManager);
            _moduleNavigationService.RegisterEntryPoint("Archive_ModuleName", "MainRegion", "Group1", typeof(ArchiveViewModel), typeof(ArchiveView), Application.Current?.TryFindResource("ArchiveIcon"));
        }
    }
}
