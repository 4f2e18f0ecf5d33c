/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): the base of a plug-in. The host
 * hands it its context, then asks it for its modules.
 */
using System.Collections.Generic;

namespace TechSmith.ExtensibilityFramework.Plugins
{
    public abstract class TechSmithPlugin
    {
        public abstract string Name { get; }

        public abstract string Description { get; }

        public IAppContextProvider ContextProvider { get; set; }

        public IEnumerable<IFeatureModule> GetModules(string moduleId) => CreateModules(moduleId);

        protected abstract IEnumerable<IFeatureModule> CreateModules(string moduleId);
    }
}
