/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): what an output gives back for
 * a file, which the host shows, copies to the clipboard and offers to open.
 */
using System;

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
    public enum OutputResult
    {
        Success,
        Failed,
        Cancelled
    }

    public class OutputResultInfo
    {
        public OutputResult Result { get; set; }

        public string ClipboardData { get; set; }

        public string Message { get; set; }

        public string OutputLocation { get; set; }

        public Action OpenOutputDestinationAction { get; set; }
    }
}
