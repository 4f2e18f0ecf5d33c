/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): a module a plug-in gives the
 * host, such as an output or an import, and the base both are built on.
 */
using TechSmith.ExtensibilityFramework.Plugins;

namespace TechSmith.ExtensibilityFramework
{
    public interface IFeatureModule
    {
        string ModuleId { get; }
    }

    public abstract class TechSmithModule : IFeatureModule
    {
        protected TechSmithModule(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
        {
            Plugin = plugin;
            PluginContext = appContextProvider;
            ModuleId = moduleId;
        }

        public TechSmithPlugin Plugin { get; }

        public IAppContextProvider PluginContext { get; }

        public string ModuleId { get; }

        public string SettingsDirectory => PluginContext.SettingsDirectory;
    }
}
