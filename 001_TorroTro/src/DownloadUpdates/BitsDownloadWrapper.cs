using System;
using TorroTro.DownloadUpdates.BITS;

namespace TorroTro.DownloadUpdates {
    internal class BitsDownloadWrapper : IDownloadWrapper {
        /// <summary>
        /// Occurs when the [download completed].
        /// </summary>
        public event EventHandler DownloadFinished;

        /// <summary>
        /// Called when [download completed].
        /// </summary>
        internal virtual void OnDownloadFinished() {
            DownloadFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when a [download error occurs].
        /// </summary>
        public event EventHandler<DownloadErrorArgs> DownloadErrorOccurred;

        /// <summary>
        /// Called when [download error].
        /// </summary>
        /// <param name="args">The <see cref="DownloadErrorArgs" /> instance containing the event data.</param>
        internal virtual void OnDownloadError(DownloadErrorArgs args) {
            DownloadErrorOccurred?.Invoke(this, args);
        }

        /// <summary>
        /// Gets or sets the manager.
        /// </summary>
        /// <value>
        /// The manager.
        /// </value>
        internal IBitsManager Manager { get; set; }

        internal BitsDownloadWrapper() {
            Manager = new BitsManager();
            Manager.DownloadStateChanged += HandleDownloadStateChanged;
        }

        /// <summary>Starts the download for the update based on the UpdateResponse object returned by CheckForUpdates.</summary>
        /// <param name="downloadSettings">The download settings.</param>
        /// <param name="downloadProgress">The download progress.</param>
        /// <returns>True if a valid request to start a download was made</returns>

        public bool DownloadFile(DownloadSettings downloadSettings, IProgress<int> downloadProgress) {
            //true if it's a resume
            bool isPaused = false;

            var job = Manager.AnyPreExistingDownloadJobs(downloadSettings.DownloadName);

            if (job != null) {
                //this checks if we are in a resume event and is not transferred
                //if that is true return the isPaused boolean for true
                isPaused = !Manager.IsJobStateTransferred(job);
                if (Manager.ResumedExistingDownload(job, downloadSettings, downloadProgress)) {
                    return isPaused;
                }
            }

            return Manager.DownloadFile(downloadSettings, downloadProgress);
        }

        /// <summary>
        /// Cancels the download
        /// </summary>
        public void CancelDownload() => Manager.CancelDownload();

        /// <summary>
        /// Pauses the download
        /// </summary>
        public void PauseDownload() => Manager.SuspendDownload();

        /// <summary>
        /// Resumes the download
        /// </summary>
        public void ResumeDownload() => Manager.ResumeDownload();

        internal void HandleDownloadStateChanged(object sender, DownloadStateArgs args) {
            switch (args.State) {
                case DownloadState.ERROR:
                    OnDownloadError(new DownloadErrorArgs(Manager.GetDownloadError()));
                    break;
                case DownloadState.COMPLETE:
                    OnDownloadFinished();
                    break;
            }
        }

        #region IDisposable Support

        private bool disposedValue;
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    Manager.DownloadStateChanged -= HandleDownloadStateChanged;
                }
                disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}
