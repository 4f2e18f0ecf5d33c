/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): the attribute that names a
 * plug-in and its version to the host.
 */
using System;

namespace TechSmith.ExtensibilityFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginMetadataAttribute : Attribute
    {
        public PluginMetadataAttribute(string id, string version)
        {
            Id = id;
            Version = version;
        }

        public string Id { get; }

        public string Version { get; }
    }
}
