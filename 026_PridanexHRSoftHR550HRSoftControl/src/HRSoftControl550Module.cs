using System;
using System.Reflection;
using Microsoft.Practices.Unity;
using log4net;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.HRSoftControl.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Device.CalnoMex.ImageAcquisition;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
using Pridanex.HRSoft.Framework.UI.Data.Services.ResourceService;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.Resources;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel;
using Pridanex.HRSoft.HR550.HRSoftControl.Manager;
using Pridanex.HRSoft.HR550.HRSoftControl.Properties;
using Pridanex.HRSoft.HR550.UI.ViewModel.SystemStatus;
using HRSoft2Settings = Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2.HRSoft2;

namespace Pridanex.HRSoft.HR550.HRSoftControl
{
    /// <summary>
    /// This class initializes HR550 specific objects
    /// </summary>
    public class HRSoftControl550Module : HRSoftControlModule
    {
        #region PRIVATE VARIABLES

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IUnityContainer _container;
        private readonly ILocalizationService _localizationService;
        private readonly IResourceService _resourceService;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Only the container is checked for null, and only after the base constructor has already
        /// received it. The two services are first dereferenced in Initialize.
        /// </summary>
        public HRSoftControl550Module(IUnityContainer container, ILocalizationService localizationService, IResourceService resourceService) : base(container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container), "Unity container must not be null!");

            _container = container;
            _localizationService = localizationService;
            _resourceService = resourceService;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Texts and view resources are registered first, then the camera as one instance per
        /// container (ContainerControlledLifetimeManager), then the registrations that need the
        /// settings manager. Registering a type again later replaces these mappings.
        /// </summary>
        public override void Initialize()
        {
            if (Logger.IsDebugEnabled) Logger.Debug("Initializing the necessary componnents for HRSoftControl550......");

            // Register resource manager for errorbox strings
            _localizationService.RegisterLocalizationManager(Properties.Resources.ResourceManager);
            // and for the system status view models of 010, whose templates follow
            _localizationService.RegisterLocalizationManager(Pridanex.HRSoft.HR550.UI.Properties.Resources.ResourceManager);

            // Register resources for the view model xaml
            _resourceService.AddResourceDictionary(new Uri(@"pack://application:,,,/Pridanex.HRSoft.HR550.UI;component/Resources/ViewModelResolution.xaml"));

            // Register camera class
            _container.RegisterType<IPridanexCamera, PridanexCamera>(new ContainerControlledLifetimeManager());

            // DEVICE TYPE DEPENDENT INITIALIZATION

            // Check device type from settings file to currently initialize the right system states
            var settingsManager = _container.Resolve<IPridanexSettingManager>();
            // With no settings manager, this module registers neither the factory nor the view
            // model. Otherwise both branches register the same types: a missing or unparsable
            // device type, a null settings object and any other device type all end up with the
            // HR550 factory. The view model has no lifetime manager, so each resolve creates a new
            // instance.
            if (settingsManager != null)
            {
                // Okay, device type has been successfully read from file
                if (Enum.TryParse((settingsManager.GetSetting(SettingsKeys.HrSoft2) as HRSoft2Settings)?.Common.DeviceType, out PridanexReworkDeviceType deviceType) && (deviceType == PridanexReworkDeviceType.HR550))
                {
                    // Register Pridanex component manager factory for device type HR550
                    _container.RegisterType<IComponentManagerFactory, ComponentManagerFactoryHr550>(new ContainerControlledLifetimeManager());

                    // Register SystemStatusControl550 viewmodel
                    _container.RegisterType<BaseSystemStatusViewModel, SystemStatusHr550ViewModel>();
                }
                else
                {
                    // Register Pridanex component manager factory for device type HR550
                    _container.RegisterType<IComponentManagerFactory, ComponentManagerFactoryHr550>(new ContainerControlledLifetimeManager());

                    // Register SystemStatusControl550 viewmodel
                    _container.RegisterType<BaseSystemStatusViewModel, SystemStatusHr550ViewModel>();
                }
            }

            // Register the HR550 managers the component manager is built from
            _container.RegisterType<IPridanexSystemBoardControlManager, PridanexSystemBoardControlManagerHR550>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IPridanexMotionControlManager, PridanexMotionControlManagerHR550>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ICalnoMexControlManager, CalnoMexControlManagerHR550>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ISolderManager, SolderManagerHr550>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IWorkflowManager, WorkflowManagerHR550>(new ContainerControlledLifetimeManager());

            // Common managers, then the component manager of the factory registered above
            base.Initialize();
        }

        #endregion
    }
}
