/*
 * Plugs the data access layer into Prism's module loading: the container comes in through the
 * constructor, and Initialize registers the database manager against its interface.
 */
using System;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using log4net;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer
{
    public class DataAccessLayerModule : IModule
    {
        #region Fields

        private readonly IUnityContainer _unityContainer;

        #endregion

        #region Constructor

        /// <summary>
        /// Fails fast on a null container so Initialize never has to check it.
        /// </summary>
        public DataAccessLayerModule(IUnityContainer unityContainer)
        {
            if (unityContainer == null)
            throw new ArgumentNullException("unityContainer", "Unity container must not be null!");

            _unityContainer = unityContainer;
        }

        #endregion

        #region Public Methods

        public void Initialize()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Initializing the DataAccessLayerModule with 'PridanexDatabaseManager'");

            // ContainerControlledLifetimeManager makes the container hand out one shared manager,
            // so every consumer sees the same connection data and the same lazily built unit of
            // work.
            _unityContainer.RegisterType<IPridanexDatabaseManager, PridanexDatabaseManager>(new ContainerControlledLifetimeManager());
        }

        #endregion

        #region Loggers

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
