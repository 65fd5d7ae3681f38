/*
 * Plugs the configuration services into a Prism application: the constructor maps each service
 * interface to its implementation in the shared Unity container, and Initialize then resolves
 * every concrete class once. Registration happens in the constructor, so the mappings already
 * exist when Prism calls Initialize.
 */
using ConfigurationManagerModel.Classes;
using ConfigurationManagerModel.Interfaces;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace ConfigurationManagerModel
{
    public class ConfigurationManagerModule : IModule
    {
        private readonly IUnityContainer _container;

        public ConfigurationManagerModule(IUnityContainer container)
        {
            _container = container;
            RegisterTypes();
        }

        /// <summary>
        /// Resolving each concrete class forces Unity to construct it, so a class that cannot be
        /// built fails during module initialization instead of at first use.
        /// </summary>
        public void Initialize()
        {
            /////Resolve eine schicht and resolve andere schicht wieder am besten jeden einzele Schicht resolve
            _container.Resolve<InformationLocationValidateService>();
            _container.Resolve<LogDataManager>();
            _container.Resolve<SystemInformationManager>();
            _container.Resolve<IsDirectoryWritsbleService>();
            _container.Resolve<DeviceManager>();
            _container.Resolve<SqlServerErrorLogManager>();
        }

        /// <summary>
        /// Registers the Types for UnityContainer
        /// </summary>
        private void RegisterTypes()
        {
            // RegisterType without a lifetime manager is transient: each resolve of an interface
            // creates a new instance, so callers never share a service object.
            _container.RegisterType<IInformationLocationValidate, InformationLocationValidateService>();
            _container.RegisterType<IInformationManager, LogDataManager>();
            _container.RegisterType<ISystemInformationManager, SystemInformationManager>();
            _container.RegisterType<IIsDirectoryWritsbleService, IsDirectoryWritsbleService>();
            _container.RegisterType<IDeviceManager, DeviceManager>();
            _container.RegisterType<ISqlServerErrorLogManager, SqlServerErrorLogManager>();
        }
    }
}
