// Stand-in for Unity 2/3's lifetime managers (LifetimeManager, ContainerControlledLifetimeManager, TransientLifetimeManager).
namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Says how long a registered object lives. Each registration gets its own Unity 5 lifetime
    /// manager made from this one.
    /// </summary>
    public abstract class LifetimeManager
    {
        internal abstract global::Unity.Lifetime.LifetimeManager CreateUnityLifetimeManager();
    }

    /// <summary>One instance per container (a singleton there), disposed with the container.</summary>
    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.LifetimeManager CreateUnityLifetimeManager()
        {
            return new global::Unity.Lifetime.ContainerControlledLifetimeManager();
        }
    }

    /// <summary>A new instance on every resolve.</summary>
    public class TransientLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.LifetimeManager CreateUnityLifetimeManager()
        {
            return new global::Unity.Lifetime.TransientLifetimeManager();
        }
    }
}
