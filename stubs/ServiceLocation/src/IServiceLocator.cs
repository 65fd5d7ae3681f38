// Stand-in for ServiceLocation 1.x's Microsoft.Practices.ServiceLocation.IServiceLocator.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Hands out services from whatever container stands behind it.
    /// </summary>
    public interface IServiceLocator
    {
        /// <summary>The instance of <paramref name="serviceType"/> registered under <paramref name="key"/> (null: the default one).</summary>
        object GetInstance(Type serviceType, string key);

        /// <summary>The default instance of <typeparamref name="TService"/>.</summary>
        TService GetInstance<TService>();
    }
}
