// Stand-in for Prism 5's Microsoft.Practices.Prism.Bootstrapper.
using System.Windows;
using System.Windows.Markup;
using Microsoft.Practices.Prism.Modularity;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]

namespace Microsoft.Practices.Prism
{
    /// <summary>
    /// Starts a modular program: module catalogue, container, shell, modules (see UnityBootstrapper.Run).
    /// </summary>
    public abstract class Bootstrapper
    {
        protected IModuleCatalog ModuleCatalog { get; set; }

        protected DependencyObject Shell { get; set; }

        public abstract void Run();

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        /// <summary>Hook: derived starts add their modules to <see cref="ModuleCatalog"/> here.</summary>
        protected virtual void ConfigureModuleCatalog()
        {
        }

        /// <summary>Builds the main window; its regions are registered before <see cref="InitializeShell"/>.</summary>
        protected abstract DependencyObject CreateShell();

        /// <summary>Hook: derived starts show the shell here.</summary>
        protected virtual void InitializeShell()
        {
        }

        protected abstract void InitializeModules();
    }
}
