// Stand-in for Prism 5's Microsoft.Practices.Prism.UnityExtensions.UnityBootstrapper.
using System;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// A bootstrapper whose container is Unity.
    /// </summary>
    public abstract class UnityBootstrapper : Bootstrapper
    {
        public IUnityContainer Container { get; protected set; }

        /// <summary>
        /// Module catalogue, container set-up, service locator, shell (its regions registered, then
        /// InitializeShell), and last the modules in catalogue order.
        /// </summary>
        public override void Run()
        {
            ModuleCatalog = CreateModuleCatalog();
            ConfigureModuleCatalog();

            Container = CreateContainer();
            ConfigureContainer();
            ConfigureServiceLocator();

            Shell = CreateShell();
            if (Shell != null)
            {
                RegionNameAttachment.RegisterRegions(Shell);
                InitializeShell();
            }

            InitializeModules();
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        /// <summary>Registers the catalogue, the service locator and the region manager (both single instances).</summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IModuleCatalog>(ModuleCatalog);
            Container.RegisterType<IServiceLocator, UnityServiceLocatorAdapter>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
        }

        protected virtual void ConfigureServiceLocator()
        {
            var locator = Container.Resolve<IServiceLocator>();
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>Builds each catalogued module through the container and initialises it.</summary>
        protected override void InitializeModules()
        {
            foreach (var moduleInfo in ModuleCatalog.Modules)
            {
                var module = (IModule)Container.Resolve(Type.GetType(moduleInfo.ModuleType, true));
                module.Initialize();
            }
        }
    }
}
