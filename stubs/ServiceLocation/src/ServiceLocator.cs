// Stand-in for ServiceLocation 1.x's Microsoft.Practices.ServiceLocation.ServiceLocator and ServiceLocatorProvider.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>Gives the locator in use.</summary>
    public delegate IServiceLocator ServiceLocatorProvider();

    /// <summary>
    /// The process-wide access point to the locator that a start sets up.
    /// </summary>
    public static class ServiceLocator
    {
        private static ServiceLocatorProvider _currentProvider;

        /// <summary>The locator the provider gives; throws while no provider is set.</summary>
        public static IServiceLocator Current
        {
            get
            {
                if (_currentProvider == null)
                {
                    throw new InvalidOperationException("ServiceLocationProvider must be set.");
                }

                return _currentProvider();
            }
        }

        /// <summary>Sets the provider that <see cref="Current"/> asks.</summary>
        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            _currentProvider = newProvider;
        }
    }
}
