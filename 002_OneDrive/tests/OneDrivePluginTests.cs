/*
 * The plug-in's jobs that run without a window, through OneDrivePlugin as the host joins it,
 * against the drive stand-in started for each test, with the upload prompt off and a refresh
 * token in the token cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins.Import;
using TechSmith.ExtensibilityFramework.Plugins.Output;
using Xunit;

using OneDrive.Authentication;
using OneDrive.FileManagement;
using OneDrive.Import;
using OneDrive.Utilities;

namespace OneDrive.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temp folder, server
    /// and plug-in, and Dispose removes them.
    /// </summary>
    public sealed class OneDrivePluginTests : IDisposable
    {
        public OneDrivePluginTests()
        {
            Directory.CreateDirectory(_settings);
            // Listening on port 0 lets the system choose a free port, and the listener is stopped
            // at once so the server can bind that port.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = new DriveServer.DriveServer(port, _drive, false);
            // Endpoints reads these variables each time it builds an address, so from here on both
            // the drive API and the sign-in service point at the local server.
            Environment.SetEnvironmentVariable("ONEDRIVE_API_URL", _server.BaseUrl);
            Environment.SetEnvironmentVariable("ONEDRIVE_SIGNIN_URL", _server.BaseUrl);
            File.WriteAllText(Path.Combine(_settings, "OneDrivePreferences.xml"), "<Preferences><PromptForSettings>false</PromptForSettings></Preferences>");
            // Only a refresh token is cached, so ExpiresOn stays DateTime.MinValue and SignIn
            // skips the cached access token and redeems the refresh token at the server, with no
            // window.
            File.WriteAllText(_tokenCache, "{\"RefreshToken\":\"cached\"}");
            _plugin = new OneDrivePlugin { ContextProvider = new AppContextProvider(_settings) };
        }

        public void Dispose()
        {
            _server.Dispose();
            // Deleting recursively removes the settings, the drive folder and any imports
            // together, since all of them lie under _folder.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task UploadPutsTheFileInTheDriveAndReturnsItsShareLink()
        {
            byte[] data = MakeFile("Lesson 1.mp4", 11000000);
            var progress = new Progress();

            var result = await UploadAsync(new FileMetadata(_file, FileFormat.MP4), progress);

            Assert.Equal(OutputResult.Success, result.Result);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(_drive, "Lesson 1.mp4")));
            // The share link is returned both as clipboard data and as the output location.
            Assert.StartsWith(_server.BaseUrl + "/share/", result.ClipboardData);
            Assert.Equal(result.ClipboardData, result.OutputLocation);
            // The exact progress sequence is checked: two reports, 95 then 100.
            Assert.Equal(new[] { 95, 100 }, progress.Reports);
        }

        [Fact]
        public async Task UploadOfAFileOverTheLimitFailsBeforeSignIn()
        {
            MakeFile("Big.mp4", 1);
            // Without a token cache, reaching sign-in would need the window, so the size error
            // shows that the limit is checked first.
            File.Delete(_tokenCache);

            // FileSize 10737418241 is one byte over 10737418240 and is taken from the metadata,
            // while the file on disk holds a single byte.
            var result = await UploadAsync(new FileMetadata(_file, FileFormat.MP4) { FileSize = 10737418241 }, new Progress());

            Assert.Equal(OutputResult.Failed, result.Result);
            Assert.Equal(Properties.Resources.ErrorFileToLarge, result.Message);
        }

        [Fact]
        public async Task UploadOfAnEmptyFileFailsAndLeavesNothing()
        {
            MakeFile("Empty.mp4", 0);

            var result = await UploadAsync(new FileMetadata(_file, FileFormat.MP4), new Progress());

            // A zero-byte file is reported as a communication failure, not as a size error.
            Assert.Equal(OutputResult.Failed, result.Result);
            Assert.Equal(Properties.Resources.ErrorOneDriveCommunication, result.Message);
            Assert.Empty(Directory.GetFiles(_drive));
        }

        [Fact]
        public async Task CancelledUploadSendsNothing()
        {
            MakeFile("Cancelled.mp4", 100);

            // The token is already cancelled when the run starts.
            var result = await UploadAsync(new FileMetadata(_file, FileFormat.MP4), new Progress(), new CancellationToken(true));

            Assert.Equal(OutputResult.Cancelled, result.Result);
            Assert.Empty(Directory.GetFiles(_drive));
        }

        [Fact]
        public async Task UploadWhoseLinkRequestFailsReturnsTheItemsOwnUrl()
        {
            MakeFile("Gone.mp4", 100);
            // The item is taken away when the last chunk is reported, so the link request finds nothing.
            var progress = new Progress(() => File.Delete(Path.Combine(_drive, "Gone.mp4")));

            var result = await UploadAsync(new FileMetadata(_file, FileFormat.MP4), progress);

            Assert.Equal(OutputResult.Success, result.Result);
            // With no share link, the result carries the item's own address from the server.
            Assert.Equal(_server.BaseUrl + "/drive/Gone.mp4", result.ClipboardData);
        }

        [Fact]
        public async Task UploadRefusedByTheServerFails()
        {
            MakeFile("Refused.mp4", 100);
            var auth = await SignInAsync();

            // Calling Uploader directly lets the test pass "missing-folder", which the server
            // refuses, and the refusal comes back as Failed with the communication message.
            var result = await new Uploader(auth).Upload(_file, "Refused.mp4", "missing-folder", new Progress(), CancellationToken.None);

            Assert.Equal(OutputResult.Failed, result.Result);
            Assert.Equal(Properties.Resources.ErrorOneDriveCommunication, result.Message);
        }

        [Fact]
        public async Task SilentSignInStoresTheAccountAndSignOutForgetsTheTokens()
        {
            var auth = await SignInAsync();

            Assert.Equal("user@drive.invalid", PreferencesManager.Prefs.UserEmail);
            Assert.Equal("root", PreferencesManager.Prefs.RootFolderId);
            Assert.True(auth.IsOneDrivePersonalAccount);
            Assert.NotEmpty(await auth.GetAuthenticatedRequestHelper().SendGetRequestAsync(Endpoints.MeEndpoint));

            auth.SignOut();

            // After SignOut the manager holds no tokens, so the request helper sends no bearer
            // header, the server refuses, and SendGetRequestAsync returns an empty string.
            Assert.False(File.Exists(_tokenCache));
            Assert.Empty(await auth.GetAuthenticatedRequestHelper().SendGetRequestAsync(Endpoints.MeEndpoint));
        }

        [Fact]
        public void PreferencesAreKeptAndReset()
        {
            PreferencesManager.Initialize(_settings);
            PreferencesManager.Prefs.UploadFolderId = "folder";
            Assert.True(PreferencesManager.Write());

            PreferencesManager.Initialize(_settings);
            Assert.Equal("folder", PreferencesManager.Prefs.UploadFolderId);
            // The PromptForSettings value of false from the constructor's file survives the write
            // and the reload.
            Assert.False(PreferencesManager.Prefs.PromptForSettings);

            // Reading defaults back after Reset and Initialize shows that Reset changes the stored
            // file, not only the object in memory.
            PreferencesManager.Reset();
            PreferencesManager.Initialize(_settings);
            Assert.Null(PreferencesManager.Prefs.UploadFolderId);
            Assert.True(PreferencesManager.Prefs.PromptForSettings);
        }

        [Fact]
        public async Task ImportDownloadsThePickedFiles()
        {
            Directory.CreateDirectory(_drive);
            File.WriteAllBytes(Path.Combine(_drive, "Clip.mp4"), new byte[] { 1, 2, 3 });
            var import = _plugin.GetModules("test").OfType<OneDriveImport>().Single();
            var auth = await SignInAsync();
            // A null folder id lists the root's children (items/root/children), and foldersOnly
            // set to false keeps files, so Clip.mp4 is picked.
            var picked = (await new OneDriveFileProvider(auth, false).GetChildrenAsync(null)).ToList();
            var progress = new Progress();

            // DownloadFilesAsync is called directly, which skips the file picker window.
            var paths = await import.DownloadFilesAsync(auth.GetAuthenticatedRequestHelper(), picked, Path.Combine(_folder, "imported"), progress, CancellationToken.None);

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(paths.Single()));
            // With 3 bytes in all, the last report is 3 * 100 / 3 = 100.
            Assert.Equal(100, progress.Reports.Last());
        }

        private async Task<OutputResultInfo> UploadAsync(FileMetadata file, Progress progress, CancellationToken cancelToken = default)
        {
            var output = _plugin.GetModules("test").OfType<TechSmithOutput>().Single();
            // Single checks that the one input file yields exactly one result.
            return (await output.RunOutputAsync(new[] { file }, progress, cancelToken)).Single();
        }

        private async Task<AuthenticationManager> SignInAsync()
        {
            // Preferences and the token cache path are set before the manager is made, because
            // sign-in reads the cache and writes the account into the preferences.
            PreferencesManager.Initialize(_settings);
            TokenCacheHelper.SetCachePath(_settings);
            var auth = new AuthenticationManager(_plugin.ContextProvider);
            // Sign-in succeeds silently through the cached refresh token.
            Assert.True(await auth.SignIn());
            return auth;
        }

        private byte[] MakeFile(string name, int size)
        {
            _file = Path.Combine(_folder, name);
            var data = new byte[size];
            // Seeding Random with the size makes the bytes repeatable, and they are returned for
            // comparison with the drive's copy.
            new Random(size).NextBytes(data);
            File.WriteAllBytes(_file, data);
            return data;
        }

        /// <summary>
        /// One listener serves both interfaces: output progress goes into the same list without the
        /// file index, and the action runs on each report of 100.
        /// </summary>
        private sealed class Progress : IOutputListener, IImportListener
        {
            public Progress(Action onDone = null)
            {
                _onDone = onDone;
            }

            public List<int> Reports { get; } = new List<int>();

            public void ReportOutputProgress(int percent, int fileIndex) => ReportImportProgress(percent);

            public void ReportImportProgress(int percent)
            {
                Reports.Add(percent);
                if (percent == 100)
                    _onDone?.Invoke();
            }

            private readonly Action _onDone;
        }

        /// <summary>
        /// A new GUID in "N" form gives each test instance its own folder under the temp path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string _settings => Path.Combine(_folder, "settings");
        private string _drive => Path.Combine(_folder, "drive");
        private string _tokenCache => Path.Combine(_settings, "OneDriveTokenCache.json");
        private readonly DriveServer.DriveServer _server;
        private readonly OneDrivePlugin _plugin;
        /// <summary>
        /// Set by MakeFile to the most recently made file.
        /// </summary>
        private string _file;
    }
}
