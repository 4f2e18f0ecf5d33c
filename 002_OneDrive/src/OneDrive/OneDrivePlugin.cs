/*
 * Registers this add-in with the host and builds its two feature modules, an output and an import,
 * both bound to the same plugin and module id.
 */
using System.Collections.Generic;

using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;

namespace OneDrive
{
    [PluginMetadata("{808B71EE-F742-4561-9EEA-B75D85DFF706}", "4.6")]
    public sealed class OneDrivePlugin : TechSmithPlugin
    {
        /// <summary>
        /// Display name and description come from localized resources.
        /// </summary>
        public override string Name => Properties.Resources.OutputName;
        public override string Description => Properties.Resources.OutputDescription;

        protected override IEnumerable<IFeatureModule> CreateModules(string moduleId)
        {
            return new List<IFeatureModule>
            {
                new OneDriveOutput(this, ContextProvider, moduleId),
                new Import.OneDriveImport(this, ContextProvider, moduleId)
            };
        }
    }
}
