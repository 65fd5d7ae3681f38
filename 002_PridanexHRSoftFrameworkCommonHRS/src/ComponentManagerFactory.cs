using Pridanex.HRSoft.Framework.Common.Interfaces;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Microsoft.Practices.Unity;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    /// <summary>
    /// Class representation of the abstract Component manager factory
    /// </summary>
    public abstract class ComponentManagerFactory : IComponentManagerFactory
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="unityContainer">Unity container</param>
        protected ComponentManagerFactory(IUnityContainer unityContainer)
        {
            // The container is stored as given, without a null check. Derived factories reach it
            // through the protected Container property, which they can also replace.
            Container = unityContainer;
        }

        /// <summary>
        /// Unity container
        /// </summary>
        protected IUnityContainer Container { get; set; }
        
        /// <summary>
        /// Creates a Component manager
        /// </summary>
        public abstract IComponentManager CreateComponentManager();
    }
}
