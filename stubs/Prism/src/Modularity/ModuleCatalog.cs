// Stand-in for Prism 5's module catalogue (Microsoft.Practices.Prism.Modularity: IModuleCatalog, ModuleCatalog, ModuleInfo).
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module known to the catalogue: its name and assembly-qualified type.</summary>
    public class ModuleInfo
    {
        public ModuleInfo(string name, string type)
        {
            ModuleName = name;
            ModuleType = type;
        }

        public string ModuleName { get; }

        public string ModuleType { get; }
    }

    /// <summary>The modules a program loads, in the order they are initialised.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => _modules;

        /// <summary>Adds the module type; modules are initialised in the order they were added.</summary>
        public ModuleCatalog AddModule(Type moduleType)
        {
            _modules.Add(new ModuleInfo(moduleType.Name, moduleType.AssemblyQualifiedName));
            return this;
        }
    }
}
