// Stand-in for Prism 5's Microsoft.Practices.Prism.UnityExtensions.UnityServiceLocatorAdapter.
using System;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>The service locator over a Unity container.</summary>
    public class UnityServiceLocatorAdapter : IServiceLocator
    {
        private readonly IUnityContainer _unityContainer;

        public UnityServiceLocatorAdapter(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        /// <summary>
        /// Resolution failures come through as Unity's own exception here, where Prism's adapter
        /// wraps them in ActivationException.
        /// </summary>
        public object GetInstance(Type serviceType, string key)
        {
            return _unityContainer.Resolve(serviceType, key);
        }

        public TService GetInstance<TService>()
        {
            return (TService)_unityContainer.Resolve(typeof(TService), null);
        }
    }
}
