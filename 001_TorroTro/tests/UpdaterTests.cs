/*
 * Exercises Updater end to end against an UpdateServer on a local port that reads its offers from
 * a catalogue file. Each test instance gets a fresh temp folder holding the catalogue, the
 * download folder and one source file. Tests write catalogue lines, then check the update
 * response, the download events or the installer's log. DownloadCompleted and DownloadError are
 * captured in two TaskCompletionSources that tests await with a ten-second limit. The pause and
 * cancel tests use a named pipe as the source, so the transfer cannot finish until the test writes
 * to it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using Xunit;

namespace TorroTro.Tests {
    /// <summary>The four jobs of <see cref="Updater" /> with its real parts, against the update-server stand-in.</summary>
    public sealed class UpdaterTests : IDisposable {
        public UpdaterTests() {
            Directory.CreateDirectory(_downloads);
            // Binding to port 0 lets the OS pick a free port, which is read and then released so
            // the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new UpdateServer.UpdateServer(port, _catalogue);
            _updater = new Updater { ServerUri = _server.Uri };
            // TrySetResult returns false instead of throwing, so a repeated event does no harm.
            _updater.DownloadCompleted += (sender, e) => _completed.TrySetResult(e.Result);
            _updater.DownloadError += (sender, e) => _failed.TrySetResult(e.Result);
        }

        public void Dispose() {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task CheckForUpdatesAnswersTheNewestVersionAboveTheCurrentOne() {
            // The lines are out of order, so the answer must be the highest version above 1.5,
            // here 3.0, not the last line.
            System.IO.File.WriteAllLines(_catalogue, new[] {
                "Check 1.0 file:///a.exe AA https://notes.invalid/1",
                "Check 3.0 file:///c.exe CC https://notes.invalid/3",
                "Check 2.0 file:///b.exe BB https://notes.invalid/2"
            });

            var response = await _updater.CheckForUpdatesAsync(new ProductInfo("Check", new Version(1, 5)));

            Assert.Equal(new Version(3, 0), response.NextVersion);
            Assert.Equal(new Version(1, 5), response.CurrentVersion);
            Assert.Equal(new Uri("https://notes.invalid/3"), response.ReleaseNotesURL);
            Assert.False(response.IsUpToDate());
        }

        [Fact]
        public async Task CheckForUpdatesOfAnUnknownProductThrowsWithTheSoapFault() {
            // Only Known is listed, so asking for Unknown makes the server answer with a fault,
            // which arrives wrapped around a SoapException.
            System.IO.File.WriteAllLines(_catalogue, new[] { "Known 2.0 file:///a.exe AA" });

            var ex = await Assert.ThrowsAsync<CheckForUpdatesException>(() => _updater.CheckForUpdatesAsync(new ProductInfo("Unknown", new Version(1, 0))));

            Assert.IsType<SoapException>(ex.InnerException);
        }

        [Fact]
        public async Task CheckForUpdatesWithoutAServerThrows() {
            // Disposing the server first leaves nothing listening at ServerUri.
            _server.Dispose();

            await Assert.ThrowsAsync<CheckForUpdatesException>(() => _updater.CheckForUpdatesAsync(new ProductInfo("Check", new Version(1, 0))));
        }

        [Fact]
        public async Task DownloadCopiesTheInstallerThroughBitsAndReportsProgress() {
            // The fixed seed makes the 300000 bytes the same on every run.
            byte[] data = new byte[300000];
            new Random(1).NextBytes(data);
            var response = await OfferAsync("Download", WriteSource(data), Sha1(data));
            int lastProgress = -1;

            Assert.True(await _updater.StartDownloadAsync(new DownloadOptions(_downloads), response, new SyncProgress(p => lastProgress = p)));
            var result = await Finished(_completed.Task);

            Assert.Equal(Path.Combine(_downloads, "Download2Update.exe"), result.InstallerPath);
            Assert.Equal(data, System.IO.File.ReadAllBytes(result.InstallerPath));
            Assert.Equal(100, lastProgress);
        }

        [Fact]
        public async Task DownloadWithAWrongHashRaisesDownloadError() {
            var response = await OfferAsync("WrongHash", WriteSource(new byte[] { 1, 2, 3 }), "0000000000000000000000000000000000000000");

            await _updater.StartDownloadAsync(new DownloadOptions(_downloads), response);
            var error = await Finished(_failed.Task);

            Assert.Equal(DownloadErrorCodes.InvalidHashcodeError, error.DownloadErrorCode);
            // The completion source stays unset, so a failed hash check raises only DownloadError.
            Assert.False(_completed.Task.IsCompleted);
        }

        [Fact]
        public async Task DownloadOfAFileAlreadyThereCompletesAtOnce() {
            byte[] data = { 4, 5, 6 };
            var response = await OfferAsync("Present", WriteSource(data), Sha1(data));
            string target = Path.Combine(_downloads, "Present2Update.exe");
            // The target already holds matching bytes, so StartDownloadAsync returns false, yet
            // DownloadCompleted still reports that path.
            System.IO.File.WriteAllBytes(target, data);

            Assert.False(await _updater.StartDownloadAsync(new DownloadOptions(_downloads), response));

            Assert.Equal(target, (await Finished(_completed.Task)).InstallerPath);
        }

        [Fact]
        public async Task DownloadOfAnUpToDateResponseIsRefused() {
            // Listing version 1.0 for a product already at 1.0 gives an up-to-date response, which
            // StartDownloadAsync rejects with ArgumentException.
            System.IO.File.WriteAllLines(_catalogue, new[] { "Current 1.0 file:///a.exe AA" });
            var response = await _updater.CheckForUpdatesAsync(new ProductInfo("Current", new Version(1, 0)));

            Assert.True(response.IsUpToDate());
            await Assert.ThrowsAsync<ArgumentException>(() => _updater.StartDownloadAsync(new DownloadOptions(_downloads), response));
        }

        [Fact]
        public async Task PausedDownloadWaitsUntilResumed() {
            byte[] data = { 7, 8, 9 };
            // With a FIFO as the source, nothing can be read until the test writes, so the job is
            // still running when it is paused.
            var response = await OfferAsync("Paused", MakeFifo(), Sha1(data));

            await _updater.StartDownloadAsync(new DownloadOptions(_downloads), response);
            _updater.PauseDownloadingUpdate();
            // Opening a FIFO for writing blocks until a reader opens it, so the write runs on a
            // pool thread.
            await Task.Run(() => WriteFifo(data));
            await Task.Delay(500);
            Assert.False(_completed.Task.IsCompleted);
            Assert.False(System.IO.File.Exists(Path.Combine(_downloads, "Paused2Update.exe")));

            _updater.ResumeDownloadingUpdate();

            Assert.Equal(data, System.IO.File.ReadAllBytes((await Finished(_completed.Task)).InstallerPath));
        }

        [Fact]
        public async Task CancelledDownloadLeavesNothing() {
            var response = await OfferAsync("Cancelled", MakeFifo(), Sha1(new byte[] { 1 }));

            await _updater.StartDownloadAsync(new DownloadOptions(_downloads), response);
            _updater.CancelDownloadingUpdate();
            // The cancelled job opens the source and hangs up without reading, so the write may fail.
            await Task.Run(() => Record.Exception(() => WriteFifo(new byte[] { 1 })));
            await Task.Delay(500);

            // Cancelling raises neither event and leaves the download folder empty.
            Assert.False(_completed.Task.IsCompleted || _failed.Task.IsCompleted);
            Assert.Empty(Directory.GetFiles(_downloads));
        }

        [Fact]
        public async Task InstallStartsTheInstallerWithTheInstallOptions() {
            string installer = Path.Combine(_downloads, "Setup.exe");
            // ExampleInstaller writes installed.log beside itself, so this copy in the downloads
            // folder logs there.
            System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExampleInstaller.exe"), installer);
            string log = Path.Combine(_downloads, "installed.log");

            await _updater.InstallUpdateAsync(new DownloadResult(installer, Sha1(System.IO.File.ReadAllBytes(installer))), InstallOptions.Quiet);

            string text = string.Empty;
            // Polls up to 100 times at 100 ms intervals, about ten seconds, until the line ends
            // with a newline. An IOException while the installer still holds the file is ignored.
            for (int i = 0; i < 100 && !text.EndsWith(Environment.NewLine); i++) {
                await Task.Delay(100);
                try {
                    text = System.IO.File.ReadAllText(log);
                }
                catch (IOException) {
                }
            }
            // The log must hold exactly the quiet option's text as the arguments.
            Assert.Equal("Installed with arguments: " + InstallOptions.Quiet + Environment.NewLine, text);
        }

        [Fact]
        public async Task InstallWithAWrongHashThrows() {
            // A two-character hash cannot equal a 40-character SHA-1 hex string, so the install
            // fails with an InvalidHashException inside.
            string installer = WriteSource(new byte[] { 1 }).LocalPath;

            var ex = await Assert.ThrowsAsync<UnableToInstallUpdateException>(() => _updater.InstallUpdateAsync(new DownloadResult(installer, "00")));

            Assert.IsType<InvalidHashException>(ex.InnerException);
        }

        /// <summary>
        /// Offers version 2.0 while asking as version 1.0, so the response offers an update.
        /// </summary>
        private async Task<UpdateResponse> OfferAsync(string product, Uri link, string sha1) {
            System.IO.File.WriteAllLines(_catalogue, new[] { $"{product} 2.0 {link.AbsoluteUri} {sha1}" });
            return await _updater.CheckForUpdatesAsync(new ProductInfo(product, new Version(1, 0)));
        }

        private Uri WriteSource(byte[] data) {
            System.IO.File.WriteAllBytes(_source, data);
            return new Uri(_source);
        }

        /// <summary>
        /// mkfifo must be present, so these tests need a Unix-like system; the path is quoted
        /// because it contains a space.
        /// </summary>
        private Uri MakeFifo() {
            Process.Start("mkfifo", "\"" + _source + "\"").WaitForExit();
            return new Uri(_source);
        }

        private void WriteFifo(byte[] data) {
            using (var fifo = new FileStream(_source, FileMode.Open, FileAccess.Write, FileShare.ReadWrite)) {
                fifo.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Fails the test after ten seconds instead of letting it hang on an event that never
        /// comes.
        /// </summary>
        private static async Task<T> Finished<T>(Task<T> task) {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }

        private static string Sha1(byte[] data) {
            using (var sha1 = SHA1.Create()) {
                return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Calls back at once on the reporting thread, unlike Progress&lt;T&gt;, which posts to the
        /// captured SynchronizationContext or the thread pool.
        /// </summary>
        private sealed class SyncProgress : IProgress<int> {
            public SyncProgress(Action<int> report) {
                _report = report;
            }

            public void Report(int value) => _report(value);

            private readonly Action<int> _report;
        }

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string _downloads => Path.Combine(_folder, "downloads");
        private string _catalogue => Path.Combine(_folder, "catalogue.txt");
        private string _source => Path.Combine(_folder, "new version.exe");
        private readonly UpdateServer.UpdateServer _server;
        private readonly Updater _updater;
        private readonly TaskCompletionSource<DownloadResult> _completed = new TaskCompletionSource<DownloadResult>();
        private readonly TaskCompletionSource<DownloadError> _failed = new TaskCompletionSource<DownloadError>();
    }
}
