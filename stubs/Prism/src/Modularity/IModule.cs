// Stand-in for Prism 5's Microsoft.Practices.Prism.Modularity.IModule.
namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module; the bootstrapper builds it through the container and calls Initialize once.</summary>
    public interface IModule
    {
        void Initialize();
    }
}
