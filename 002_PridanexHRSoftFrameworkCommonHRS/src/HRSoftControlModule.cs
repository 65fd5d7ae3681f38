/*
 * Sets up this module's services in a Unity container when the module is initialized. The
 * constructor only keeps the container. Initialize then registers the module's resource texts with
 * the localization service if one can be resolved, and registers five manager interfaces with
 * their implementations. Last, it asks a component manager factory for a component manager and
 * starts that manager's initialization if it has not run yet.
 */
using System;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.HRSoftControl;
using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using log4net;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.UI.Localization;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Prism's module loading calls Initialize on the module, and the registrations made there go
    /// into the container given to the constructor.
    /// </summary>
    public class HRSoftControlModule : IModule
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IUnityContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="HRSoftControlModule"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <exception cref="System.ArgumentNullException">container;Unity container must not be null!</exception>
        public HRSoftControlModule(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container), "Unity container must not be null!");
            }
            _container = container;
        }

        /// <summary>
        /// Registers all the necessary managers to the unity container
        /// </summary>
        public virtual void Initialize()
        {

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Registering some necessary managers to the unity container......");
            }
            // The texts of these managers: the firmware error messages and their dialogs.
            _container.TryResolve<ILocalizationService>()?.RegisterLocalizationManager(Properties.Resources.ResourceManager);
            // ContainerControlledLifetimeManager makes each of these a single instance per
            // container: the first Resolve creates it and later ones return that same object.
            _container.RegisterType<IPridanexProfileManager, PridanexProfileManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IPridanexGeneralDataManager, PridanexGeneralDataManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IUpdateManager, UpdateManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IPridanexRoleManager, PridanexRoleManager>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IPridanexErrorInfoManager, PridanexErrorInfoManager>(new ContainerControlledLifetimeManager());


            //Init components
            var componentManagerFactory = _container.Resolve<IComponentManagerFactory>();
            // Resolve, unlike TryResolve above, requires IComponentManagerFactory to be
            // resolvable; the null checks only cover a factory or manager that comes back null.
            var componentManager = componentManagerFactory?.CreateComponentManager();
            if (componentManager != null && !componentManager.IsInitialized)
            {
                // The call is not awaited, so Initialize returns while component initialization
                // may still be running.
                componentManager.InitializeAsync();
            }
        }
    }
}
