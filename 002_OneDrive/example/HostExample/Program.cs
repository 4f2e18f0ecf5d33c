/*
 * The host's part, and no more: loads the OneDrive plug-in with a settings folder, runs its output
 * module on one file, and prints the progress and the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins.Output;

namespace HostExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit codes: 2 for wrong arguments, 1 when any file's result is not Success, 0 when
            // all succeed.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono HostExample.exe SETTINGS-FOLDER FILE");
                return 2;
            }
            // The context provider is set in the initializer, before GetModules runs, so the
            // modules are built against this settings folder, made absolute.
            var plugin = new OneDrive.OneDrivePlugin { ContextProvider = new AppContextProvider(Path.GetFullPath(args[0])) };
            // First throws when the plug-in offers no output module.
            var output = plugin.GetModules("HostExample").OfType<TechSmithOutput>().First();
            Console.WriteLine("Loaded " + plugin.Name + ": " + plugin.Description);

            var file = new FileMetadata(Path.GetFullPath(args[1]), FileFormatExtensions.ForFile(args[1]));
            // GetResult blocks until the run ends and rethrows the task's own exception, not an
            // AggregateException.
            var results = output.RunOutputAsync(new[] { file }, new ConsoleListener(), CancellationToken.None).GetAwaiter().GetResult();
            foreach (var result in results)
                Console.WriteLine(result.Result + ": " + (result.OutputLocation ?? result.Message));
            return results.All(result => result.Result == OutputResult.Success) ? 0 : 1;
        }

        private sealed class ConsoleListener : IOutputListener
        {
            /// <summary>
            /// fileIndex is ignored because only one file is run.
            /// </summary>
            public void ReportOutputProgress(int percent, int fileIndex)
            {
                Console.WriteLine("Uploaded " + percent + "%");
            }
        }
    }
}
