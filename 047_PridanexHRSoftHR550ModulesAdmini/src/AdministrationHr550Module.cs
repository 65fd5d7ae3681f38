using System;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Modules.Administration.UI.ViewModel.Base;
using Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.HR550.Modules.Administration.View;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel;
using Pridanex.HRSoft.HR550.Modules.Administration.ViewModel.TeachIn;

namespace Pridanex.HRSoft.HR550.Modules.Administration
{
    /// <summary>
    /// Prism module of the HR550's administration pages: the device options page that the
    /// administration screen resolves, its teach-in workflow and the step templates. Initialised
    /// before the administration module, which builds its pages when it registers its entry point.
    /// </summary>
    public class AdministrationHr550Module : IModule
    {
        private readonly IUnityContainer _container;

        public AdministrationHr550Module(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container), "Unity container must not be null!");
            }
            _container = container;
        }

        public void Initialize()
        {
            // One page for the program: it subscribes itself to the teach-in cancel event. Each
            // teach-in gets a new workflow, which the page disposes when it ends.
            _container.RegisterType<BaseDeviceOptionsViewModel, DeviceOptionsHr550ViewModel>(new ContainerControlledLifetimeManager());
            _container.RegisterType<BaseTeachInViewModel, TeachInWorkflowHr550ViewModel>(new TransientLifetimeManager());

            _container.RegisterType(typeof(object), typeof(TeachInWorkflowView), nameof(TeachInWorkflowView), new TransientLifetimeManager());

            _container.TryResolve<ILocalizationService>()?.RegisterLocalizationManager(Properties.Resources.ResourceManager);
            _container.TryResolve<IResourceService>()?.AddResourceDictionary(new Uri("pack://application:,,,/Pridanex.HRSoft.HR550.Modules.Administration;component/Resources/DataTemplates.xaml"));
        }
    }
}
