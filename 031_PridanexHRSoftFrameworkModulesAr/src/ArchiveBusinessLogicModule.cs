/*
 * Registers the archive manager with the Unity container when the Prism module loader initializes
 * this module, so other code can resolve it through its interface.
 */
namespace Pridanex.HRSoft.Framework.Modules.Archive.BL
{
	using System;

	using Common.Interfaces.Manager;

	using Manager;

	using Microsoft.Practices.Prism.Modularity;
	using Microsoft.Practices.Unity;

    public class ArchiveBusinessLogicModule : IModule
	{
		private readonly IUnityContainer _container;

		public ArchiveBusinessLogicModule(IUnityContainer container)
		{
			_container = container;
		    if (container == null)
		    {
		        throw new ArgumentNullException(nameof(container), "Container must not be null!");
		    }
		}

		public void Initialize()
		{
		    // ContainerControlledLifetimeManager makes each resolve return one shared manager, so
		    // its event subscription and pending archive data exist once.
		    _container.RegisterType<IPridanexArchiveManager, PridanexArchiveManager>(new ContainerControlledLifetimeManager());
		}
    }
}
