/*
 * Stand-in for the plug-in SDK of the screen-recording host program, which is not on this machine.
 * It has the members that the OneDrive plug-in calls, and the public calls a host makes to load a
 * plug-in, get its modules and run them. This file: what the host tells its plug-ins.
 */
using System;

namespace TechSmith.ExtensibilityFramework
{
    public interface IAppContextProvider
    {
        /// <summary>
        /// The folder where the plug-in keeps its settings.
        /// </summary>
        string SettingsDirectory { get; }

        /// <summary>
        /// The host's main window, to own the plug-in's dialogs; zero when there is none.
        /// </summary>
        IntPtr GetParentWindowHwnd();
    }

    /// <summary>
    /// The context a host without a main window hands its plug-ins.
    /// </summary>
    public class AppContextProvider : IAppContextProvider
    {
        public AppContextProvider(string settingsDirectory)
        {
            SettingsDirectory = settingsDirectory;
        }

        public string SettingsDirectory { get; }

        public IntPtr GetParentWindowHwnd() => IntPtr.Zero;
    }
}
