/*
 * Checks a product's version against the update service named on the command line. When a newer
 * version is offered, it downloads it into the given folder and starts its installer with the
 * quiet option. The end of the download arrives as an event, so the handlers feed a
 * TaskCompletionSource that the async flow awaits. Exit code 2 means wrong usage; 1 means a failed
 * check, download or install; 0 means nothing needed doing or the installer was started.
 */
using System;
using System.Threading.Tasks;
using TorroTro;

namespace UpdateExample {
    /// <summary>Checks for an update of a product, downloads it and installs it quietly.</summary>
    public static class Program {
        /// <summary>Runs the example.</summary>
        /// <param name="args">The server URI, the product, its current version and the download folder.</param>
        /// <returns>0 when every step worked; otherwise, 1.</returns>
        public static int Main(string[] args) {
            if (args.Length != 4) {
                Console.Error.WriteLine("usage: mono UpdateExample.exe SERVER-URI PRODUCT CURRENT-VERSION DOWNLOAD-FOLDER");
                return 2;
            }
            try {
                // GetResult rethrows the task's own exception rather than an AggregateException,
                // so the filter below sees the real exception type.
                return RunAsync(args).GetAwaiter().GetResult();
            }
            catch (Exception ex) when (ex is CheckForUpdatesException || ex is UnableToInstallUpdateException) {
                Console.WriteLine(ex.Message + " " + ex.InnerException?.Message);
                return 1;
            }
        }

        private static async Task<int> RunAsync(string[] args) {
            var updater = new Updater { ServerUri = new Uri(args[0]) };
            var response = await updater.CheckForUpdatesAsync(new ProductInfo(args[1], Version.Parse(args[2])));
            Console.Write(response);
            if (response.IsUpToDate()) {
                return 0;
            }

            // Both handlers are attached before the download starts, so an event raised during
            // StartDownloadAsync is not missed; a null result marks a failed download.
            var finished = new TaskCompletionSource<DownloadResult>();
            updater.DownloadCompleted += (sender, e) => finished.TrySetResult(e.Result);
            updater.DownloadError += (sender, e) => {
                Console.Write(e.Result);
                finished.TrySetResult(null);
            };
            await updater.StartDownloadAsync(new DownloadOptions(args[3]), response, new ConsoleProgress());
            var result = await finished.Task;
            if (result == null) {
                return 1;
            }
            Console.Write(result);

            await updater.InstallUpdateAsync(result, InstallOptions.Quiet);
            Console.WriteLine("Installer started: " + result.InstallerPath + " " + InstallOptions.Quiet);
            return 0;
        }

        /// <summary>
        /// Prints a percentage only when it changes; starting _last at -1 lets a first report of 0
        /// print.
        /// </summary>
        private sealed class ConsoleProgress : IProgress<int> {
            public void Report(int value) {
                if (value != _last) {
                    _last = value;
                    Console.WriteLine($"Downloaded {value}%");
                }
            }

            private int _last = -1;
        }
    }
}
