using System;

using log4net;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;

using Pridanex.HRSoft.Framework.Modules.UserManagement.BL.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;

namespace Pridanex.HRSoft.Framework.Modules.UserManagement.BL
{
    /// <summary>
    /// Module class for business logic module for user management.
    /// </summary>
    public class UserManagementBusinessLogicModule : IModule
    {
        #region Constants and Fields

        /// <summary>
        /// The logger object.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Unity container.
        /// </summary>
        private readonly IUnityContainer _unityContainer;

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementBusinessLogicModule"/> class. 
        /// </summary>
        /// <param name="unityContainer">The injected unity container object.</param>
        public UserManagementBusinessLogicModule(IUnityContainer unityContainer)
        {
            if (unityContainer == null)
            {
                throw new ArgumentNullException("unityContainer", "Unity container must not be null!");
            }

            _unityContainer = unityContainer;
        }

        #endregion
        #region Public Methods and Operators

        /// <summary>
        /// Initializes the module.
        /// </summary>
        public void Initialize()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Initializing UserManagementBusinessLogicModule.");
            }

            _unityContainer.RegisterType<IPridanexUserManager, PridanexUserManager>(
                new ContainerControlledLifetimeManager());
        }

        #endregion
    }
}
