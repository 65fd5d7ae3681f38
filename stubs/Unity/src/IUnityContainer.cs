// Stand-in for Unity 2/3's Microsoft.Practices.Unity.IUnityContainer; implemented by UnityContainer on the served Unity 5.
using System;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// The container the project registers its services in and resolves them from.
    /// </summary>
    public interface IUnityContainer : IDisposable
    {
        /// <summary>Maps <paramref name="from"/> to <paramref name="to"/> under <paramref name="name"/>; a null lifetime manager means transient.</summary>
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager);

        /// <summary>Registers an existing object for <paramref name="t"/> under <paramref name="name"/>.</summary>
        IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime);

        /// <summary>Resolves <paramref name="t"/> under <paramref name="name"/>; throws <see cref="ResolutionFailedException"/> if it cannot be built.</summary>
        object Resolve(Type t, string name);
    }
}
