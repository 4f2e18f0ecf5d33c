using System;
using System.Threading;
using System.Threading.Tasks;

namespace TorroTro {
    /// <summary>Finds, downloads, and installs updates</summary>
    public interface IUpdater {
        /// <summary>The URI used to check for updates.</summary>
        Uri ServerUri { get; set; }

        /// <summary>Subscribers to this event are notified about a completed download.</summary>
        event EventHandler<DownloadCompletedArgs> DownloadCompleted;

        /// <summary>Subscribers to this event are notified about an error with the download.</summary>
        event EventHandler<DownloadErrorArgs> DownloadError;

        /// <summary>Determines whether an update is available to download for the specified product.</summary>
        /// <param name="productInfo">The product information.</param>
        /// <returns>A task with the result of the update response.</returns>
        Task<UpdateResponse> CheckForUpdatesAsync(ProductInfo productInfo);

        /// <summary>Determines whether an update is available to download for the specified product; supports cancellation.</summary>
        /// <param name="productInfo">The product information.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task with the result of the update response.</returns>
        Task<UpdateResponse> CheckForUpdatesAsync(ProductInfo productInfo, CancellationToken cancellationToken);

        /// <summary>Starts the download for the update based on the UpdateResponse object returned by CheckForUpdates.</summary>
        /// <param name="downloadOptions">The download options.</param>
        /// <param name="updateResponse">The object returned by CheckForUpdates.</param>
        /// <returns>True if a valid request to start a download was made</returns>
        Task<bool> StartDownloadAsync(DownloadOptions downloadOptions, UpdateResponse updateResponse);

        /// <summary>Starts the download for the update, reporting its progress.</summary>
        /// <param name="downloadOptions">The download options.</param>
        /// <param name="updateResponse">The object returned by CheckForUpdates.</param>
        /// <param name="downloadProgress">The download progress. Represents a percentage 0 to 100.</param>
        /// <returns>True if a valid request to start a download was made</returns>
        Task<bool> StartDownloadAsync(DownloadOptions downloadOptions, UpdateResponse updateResponse, IProgress<int> downloadProgress);

        /// <summary>Cancels the update that is currently being downloaded.</summary>
        void CancelDownloadingUpdate();

        /// <summary>Pauses the update that is currently being downloaded.</summary>
        void PauseDownloadingUpdate();

        /// <summary>Resumes the update that is currently being downloaded</summary>
        void ResumeDownloadingUpdate();

        /// <summary>Installs the downloaded update with no extra install options.</summary>
        /// <param name="options">The result of the download to install.</param>
        Task InstallUpdateAsync(DownloadResult options);

        /// <summary>Installs the downloaded update with the specified install options.</summary>
        /// <param name="options">The result of the download to install.</param>
        /// <param name="installOptions">The install options.</param>
        Task InstallUpdateAsync(DownloadResult options, InstallOptions installOptions);
    }
}
