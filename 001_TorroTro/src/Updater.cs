using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using TorroTro.CheckForUpdates;
using TorroTro.DownloadUpdates;
using TorroTro.Utilities;

namespace TorroTro {
    /// <summary>Used to find, download, and install updates</summary>
    public class Updater : IUpdater {
        /// <summary>Initializes a new instance of the <see cref="Updater"/> class.</summary>
        public Updater() {
            ServerUri = new Uri(_defaultServerUri);
            _checkForUpdatesClient = new CheckForUpdatesWrapper();
            _hashUtility = new HashUtility(new Utilities.File());
            _process = new ProcessWrapper();
            _fileHelper = new Utilities.File();
            DownloadWrapperFactoryImpl = new DownloadWrapperFactory();
        }

        /// <summary>The URI the class uses to check for updates.</summary>
        /// <value>The URI the class uses to check for updates.</value>
        /// <remarks>Only for internal testing.</remarks>
        public Uri ServerUri { get; set; }

        /// <summary>
        /// Gets or sets the implemented factory object used to create download wrapper instances.
        /// </summary>
        /// <value>
        /// The download wrapper factory impl.
        /// </value>
        internal IDownloadWrapperFactory DownloadWrapperFactoryImpl { get; set; }

        /// <summary>
        /// Gets or sets the implemented wrapper object used for downloads.
        /// </summary>
        /// <value>
        /// The download wrapper.
        /// </value>
        internal IDownloadWrapper DownloadWrapper { get; set; }

        /// <summary>Determines whether an update is available to download for the specified product.</summary>
        /// <param name="productInfo">The product information. Ex: Name and current version</param>
        /// <returns>A task with the result of the update response.</returns>
        /// <exception  cref="CheckForUpdatesException">Error occurred while checking for updates.</exception>
        public async Task<UpdateResponse> CheckForUpdatesAsync(ProductInfo productInfo) {
            return await CheckForUpdatesAsync(productInfo, CancellationToken.None);
        }

        /// <summary>Determines whether an update is available to download for the specified product; supports cancellation.</summary>
        /// <param name="productInfo">The product information, such as the name and current version.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task with the result of the update response.</returns>
        /// <exception  cref="CheckForUpdatesException">Error occurred while checking for updates.</exception>
        public async Task<UpdateResponse> CheckForUpdatesAsync(ProductInfo productInfo, CancellationToken cancellationToken) {
            try {
                return await _checkForUpdatesClient.SendSoapRequestAsync(productInfo, cancellationToken, ServerUri);
            }
            catch (Exception ex) when (ex is SoapException
                                       || ex is HttpRequestException
                                       || ex is TimeoutException
                                       || ex is ArgumentNullException
                                       || ex is System.ServiceModel.CommunicationException) {
                throw new CheckForUpdatesException("Error occurred while checking for updates.", ex);
            }
        }

        /// <summary>Installs the downloaded update with no extra install options.</summary>
        /// <param name="options">The downloadOptions of the update to install.</param>
        /// <exception  cref="UnableToInstallUpdateException">
        /// product
        /// or
        /// </exception>
        public async Task InstallUpdateAsync(DownloadResult options) {
            await InstallUpdateAsync(options, InstallOptions.None);
        }

        /// <summary>Installs the downloaded update with the specified install options.</summary>
        /// <param name="options">The downloadOptions of the update to install.</param>
        /// <param name="installOptions">The install options.</param>
        /// <exception  cref="UnableToInstallUpdateException">
        /// product
        /// or
        /// </exception>
        public async Task InstallUpdateAsync(DownloadResult options, InstallOptions installOptions) {
            try {
                await _hashUtility.AssertFileHasExpectedSHA1HashAsync(options.InstallerPath, options.FileHashCode);
                var startInfo = new ProcessStartInfo() {
                    FileName = options.InstallerPath,
                    CreateNoWindow = true,
                    Arguments = installOptions.ToString(),
                    Verb = "runas",
                    UseShellExecute = true
                };

                _process.Start(startInfo);
            }
            catch (Exception ex) when (ex is FileNotFoundException
                                       || ex is ObjectDisposedException
                                       || ex is ArgumentNullException
                                       || ex is InvalidHashException
                                       || ex is Win32Exception
                                       || ex is InvalidOperationException
                                       || ex is PlatformNotSupportedException) {
                throw new UnableToInstallUpdateException("Unable to install update. Please examine the inner exception for more info.", ex);
            }
        }

        internal void HandleDownloadError(object sender, DownloadErrorArgs args) {
            OnDownloadError(args);
            CleanupDownloadApi();
        }

        internal async void HandleDownloadFinishedAsync(object sender, EventArgs e) {
            try {
                await _hashUtility.AssertFileHasExpectedSHA1HashAsync(_downloadFileName, _fileHashCode);
            }
            catch (InvalidHashException) {
                string errorMessage = "The hashcode for the downloaded file is different from the database.";
                var downloadError = new DownloadError(DownloadErrorCodes.InvalidHashcodeError, 0, errorMessage);
                OnDownloadError(new DownloadErrorArgs(downloadError));
                CleanupDownloadApi();
                return;
            }
            OnDownloadCompleted(new DownloadCompletedArgs() { Result = new DownloadResult(_downloadFileName, _fileHashCode) });
            CleanupDownloadApi();
        }

        /// <summary>Subscribers to this event are notified about a completed download.</summary>
        public event EventHandler<DownloadCompletedArgs> DownloadCompleted;

        /// <summary>Called when a download is completed. Raises the DownloadCompleted event handler and notifies subscribers.</summary>
        /// <param name="args">The <see cref="DownloadCompletedArgs"/> instance containing the event data.</param>
        internal virtual void OnDownloadCompleted(DownloadCompletedArgs args) {
            DownloadCompleted?.Invoke(this, args);
        }

        /// <summary>Subscribers to this event are notified about an error with the download.</summary>
        public event EventHandler<DownloadErrorArgs> DownloadError;

        /// <summary>Called when an error occurs during a download. Raises the DownloadError event handler and notifies subscribers.</summary>
        /// <param name="args">The <see cref="DownloadErrorArgs"/> instance containing the event data.</param>
        internal virtual void OnDownloadError(DownloadErrorArgs args) {
            DownloadError?.Invoke(this, args);
        }

        /// <summary>Starts the download for the update based on the UpdateResponse object returned by CheckForUpdates.</summary>
        /// <param name="downloadOptions">The download options.</param>
        /// <param name="updateResponse">The object returned by CheckForUpdates.</param>
        /// <param name="downloadProgress">The download progress. Represents a percentage 0 to 100.</param>
        /// <returns>True if a valid request to start a download was made</returns>
        public async Task<bool> StartDownloadAsync(DownloadOptions downloadOptions, UpdateResponse updateResponse, IProgress<int> downloadProgress) {
            return await Task.Run(async () => {
                try {
                    InitializeDownloadApi();
                }
                catch (Exception ex) {
                    //Unwrap inner exceptions to get original reason.
                    while (ex.InnerException != null)
                        ex = ex.InnerException;

                    var downloadError = new DownloadError(DownloadErrorCodes.DownloadApiError, ex.HResult, ex.Message ?? "");
                    OnDownloadError(new DownloadErrorArgs(downloadError));
                    return false;
                }

                var downloadSettings = new DownloadSettings(downloadOptions, updateResponse);
                _fileHashCode = updateResponse.FileHashCode;

                string downloadName = GetDownloadName(updateResponse.Product, updateResponse.NextVersion);
                _downloadFileName = GetDownloadFileName(downloadName, downloadOptions.DownloadLocation, updateResponse.DownloadLink.AbsoluteUri);

                if (await HasFileBeenDownloadedAsync(_downloadFileName, _fileHashCode)) {
                    OnDownloadCompleted(new DownloadCompletedArgs() { Result = new DownloadResult(_downloadFileName, _fileHashCode) });
                    CleanupDownloadApi();
                    return false;
                }

                downloadSettings.DownloadName = downloadName;
                downloadSettings.DownloadFileName = _downloadFileName;
                return DownloadWrapper.DownloadFile(downloadSettings, downloadProgress);
            });
        }

        /// <summary>
        /// Starts the download for the update based on the UpdateResponse object returned by CheckForUpdates.
        /// </summary>
        /// <param name="downloadOptions">The download options.</param>
        /// <param name="updateResponse">The object returned by CheckForUpdates.</param>
        /// <returns>True if a valid request to start a download was made</returns>
        public async Task<bool> StartDownloadAsync(DownloadOptions downloadOptions, UpdateResponse updateResponse) {
            return await StartDownloadAsync(downloadOptions, updateResponse, null);
        }

        /// <summary>Cancels the update that is currently being downloaded.</summary>
        public void CancelDownloadingUpdate() {
            DownloadWrapper?.CancelDownload();
            CleanupDownloadApi();
        }

        /// <summary>Pauses the update that is currently being downloaded.</summary>
        public void PauseDownloadingUpdate() {
            DownloadWrapper?.PauseDownload();
        }

        /// <summary>Resumes the update that is currently being downloaded</summary>
        public void ResumeDownloadingUpdate() {
            DownloadWrapper?.ResumeDownload();
        }

        private void InitializeDownloadApi() {
            DownloadWrapper = DownloadWrapperFactoryImpl.CreateDownloadWrapper();
            DownloadWrapper.DownloadFinished += HandleDownloadFinishedAsync;
            DownloadWrapper.DownloadErrorOccurred += HandleDownloadError;
        }

        private void CleanupDownloadApi() {
            if (DownloadWrapper != null) {
                DownloadWrapper.DownloadFinished -= HandleDownloadFinishedAsync;
                DownloadWrapper.DownloadErrorOccurred -= HandleDownloadError;
                DownloadWrapper.Dispose();
                DownloadWrapper = null;
            }
        }

        internal string GetDownloadName(string productName, Version nextVersion) {
            return productName + nextVersion.Major + _updateString;
        }

        internal string GetDownloadFileName(string downloadName, string folder, string url) {
            string fileExtension = Path.GetExtension(url);
            string fileName = downloadName + fileExtension;
            return Path.Combine(folder, fileName);
        }

        internal async Task<bool> HasFileBeenDownloadedAsync(string downloadFileName, string fileHashCode) {
            if (_fileHelper.Exists(downloadFileName)) {
                try {
                    await _hashUtility.AssertFileHasExpectedSHA1HashAsync(downloadFileName, fileHashCode);
                }
                catch {
                    return false;
                }
                return true;
            }
            return false;
        }

        internal ICheckForUpdatesWrapper _checkForUpdatesClient;
        internal IHashUtility _hashUtility;
        internal IFile _fileHelper;
        internal IProcess _process;
        internal string _fileHashCode;
        internal string _downloadFileName;
        internal readonly string _defaultServerUri = "https://updater.example/SOLVOFENUpdate_deploy/Updates.asmx";

        private const string _updateString = "Update";
    }
}
