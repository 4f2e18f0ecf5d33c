using System;

namespace TorroTro.DownloadUpdates {
    /// <summary>
    /// Defines an implemented class's responsibility to interact with an API or the Windows library to complete a download
    /// </summary>
    internal interface IDownloadWrapper: IDisposable {
        /// <summary>
        /// Downloads the specified download settings.
        /// </summary>
        /// <param name="downloadSettings">The download settings.</param>
        /// <param name="downloadProgress">The download progress.</param>
        bool DownloadFile(DownloadSettings downloadSettings, IProgress<int> downloadProgress);

        /// <summary>
        /// Cancels the download.
        /// </summary>
        void CancelDownload();

        /// <summary>
        /// Pauses the download.
        /// </summary>
        void PauseDownload();

        /// <summary>
        /// Resumes the download.
        /// </summary>
        void ResumeDownload();

        /// <summary>
        /// Occurs when a download finishes.
        /// </summary>
        event EventHandler DownloadFinished;

        /// <summary>
        /// Occurs when a [download error occurs].
        /// </summary>
        event EventHandler<DownloadErrorArgs> DownloadErrorOccurred;
    }
}
