using System;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.View;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.View.OptionsView;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel;
using Pridanex.HRSoft.Framework.UI.Data.Services.ModuleNavigationService;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Modules.Administration.UI
{
    /// <summary>
    /// Prism module that adds the administration (options) screen at startup. The device's option
    /// page (BaseDeviceOptionsViewModel) is registered by the device's administration module, which
    /// is initialised before this one.
    /// </summary>
    public class AdministrationModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly IModuleNavigationService _moduleNavigationService;

        public AdministrationModule(IUnityContainer container, IModuleNavigationService moduleNavigationService)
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
            _container.RegisterType(typeof(object), typeof(AdministrationViewModel), nameof(AdministrationViewModel), new TransientLifetimeManager());

            // The option pages navigate AdministrationContentRegion by their view's type name.
            _container.RegisterType(typeof(object), typeof(HRSoftOptionsView), nameof(HRSoftOptionsView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(GraphOptionsView), nameof(GraphOptionsView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(DeviceOptionsView), nameof(DeviceOptionsView), new TransientLifetimeManager());
            _container.RegisterType(typeof(object), typeof(PixelShiftWorkflowView), nameof(PixelShiftWorkflowView), new TransientLifetimeManager());

            _container.TryResolve<ILocalizationService>()?.RegisterLocalizationManager(Properties.Resources.ResourceManager);
            _moduleNavigationService.RegisterEntryPoint("Administration_ModuleName", "MainRegion", "Group2", typeof(AdministrationViewModel), typeof(AdministrationView), Application.Current?.TryFindResource("AdministrationIcon"));
        }
    }
}
