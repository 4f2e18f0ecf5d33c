/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): the entries of an output's menu
 * in the host, and when the host offers each.
 */
using System;

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
    public enum MenuItemOutputTiming
    {
        BeforeOutput,
        AfterEvenIfCancelled
    }

    public interface IOutputMenuItem
    {
    }

    public class ButtonOutputMenuItem : IOutputMenuItem
    {
        public ButtonOutputMenuItem(string text, Action action, MenuItemOutputTiming timing)
        {
            Text = text;
            Action = action;
            Timing = timing;
        }

        public string Text { get; }

        /// <summary>
        /// Run when the entry is clicked; null for an entry that only shows its text.
        /// </summary>
        public Action Action { get; }

        public MenuItemOutputTiming Timing { get; }
    }

    public class SeparatorOutputMenuItem : IOutputMenuItem
    {
    }
}
