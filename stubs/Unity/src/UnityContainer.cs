// Stand-in for Unity 2/3's Microsoft.Practices.Unity.UnityContainer; hands all work on to the served Unity 5 container.
using System;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// The Unity 2/3 container API over a Unity 5 container. The container resolves itself as
    /// <see cref="IUnityContainer"/>, and unregistered concrete classes are built as Unity builds them.
    /// </summary>
    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _container = new global::Unity.UnityContainer();
        private bool _disposed;

        public UnityContainer()
        {
            // Externally controlled: disposing the inner container must not dispose this wrapper again.
            _container.RegisterInstance(typeof(IUnityContainer), null, this, new global::Unity.Lifetime.ExternallyControlledLifetimeManager());
        }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager)
        {
            _container.RegisterType(from, to, name, (global::Unity.Lifetime.ITypeLifetimeManager)lifetimeManager?.CreateUnityLifetimeManager());
            return this;
        }

        public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime)
        {
            _container.RegisterInstance(t, name, instance, (global::Unity.Lifetime.IInstanceLifetimeManager)(lifetime ?? new ContainerControlledLifetimeManager()).CreateUnityLifetimeManager());
            return this;
        }

        public object Resolve(Type t, string name)
        {
            try
            {
                return _container.Resolve(t, name);
            }
            catch (global::Unity.ResolutionFailedException ex)
            {
                throw new ResolutionFailedException(ex.TypeRequested, ex.NameRequested, ex.Message, ex);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _container.Dispose();
        }
    }
}
