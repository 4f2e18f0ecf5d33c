/*
 * Runs one BITS job for an update: it either takes over a job left under the same display name or
 * creates one from the download options, then listens to the job's Changed event. Each change
 * reports a percentage to the progress sink. A transferred or failed job raises
 * DownloadStateChanged with COMPLETE or ERROR and is detached; a cancelled job is only detached.
 * The last attached job, progress sink and error are kept in fields, so cancel, suspend and resume
 * act on that job and do nothing before one is attached.
 */
using System;
using System.Linq;
using BackgroundCopy;

namespace TorroTro.DownloadUpdates.BITS {
    /// <summary>Downloads an update with a BITS job and reports how it ends.</summary>
    internal class BitsManager : IBitsManager {
        /// <inheritdoc />
        public event EventHandler<DownloadStateArgs> DownloadStateChanged;

        /// <inheritdoc />
        public BackgroundCopyJob AnyPreExistingDownloadJobs(string downloadName) {
            return BackgroundCopyManager.EnumJobs().FirstOrDefault(job => job.DisplayName == downloadName);
        }

        /// <inheritdoc />
        public bool IsJobStateTransferred(BackgroundCopyJob job) => job.State == JobState.Transferred;

        /// <inheritdoc />
        public bool ResumedExistingDownload(BackgroundCopyJob job, DownloadSettings downloadSettings, IProgress<int> downloadProgress) {
            // A failed job, or one writing to a different local file, is cancelled, and false
            // tells the caller to start a new download.
            if (job.State == JobState.Error || job.LocalName != downloadSettings.DownloadFileName) {
                job.Cancel();
                return false;
            }
            Attach(job, downloadProgress);
            if (IsJobStateTransferred(job)) {
                // The handler is called directly with the job as sender, so a job that is already
                // transferred completes without waiting for a change event.
                HandleJobChanged(job, EventArgs.Empty);
            }
            else {
                job.Resume();
            }
            return true;
        }

        /// <inheritdoc />
        public bool DownloadFile(DownloadSettings downloadSettings, IProgress<int> downloadProgress) {
            var job = BackgroundCopyManager.CreateJob(downloadSettings.DownloadName);
            job.AddFile(downloadSettings.Response.DownloadLink.AbsoluteUri, downloadSettings.DownloadFileName);
            var options = downloadSettings.Options;
            job.Priority = options.HighPriority ? JobPriority.Foreground : JobPriority.Normal;
            job.AllowMeteredConnection = options.AllowDownloadingOverMeteredConnection;
            job.ProxyList = options.ProxyList;
            job.RetryDelay = options.DisableAutomaticRetry ? (TimeSpan?)null : _retryDelay;
            // Attaching before Resume subscribes the handler before the job can start changing.
            Attach(job, downloadProgress);
            job.Resume();
            return true;
        }

        /// <inheritdoc />
        public void CancelDownload() => _job?.Cancel();

        /// <inheritdoc />
        public void SuspendDownload() => _job?.Suspend();

        /// <inheritdoc />
        public void ResumeDownload() => _job?.Resume();

        /// <inheritdoc />
        public DownloadError GetDownloadError() => _error;

        private void Attach(BackgroundCopyJob job, IProgress<int> downloadProgress) {
            _job = job;
            _progress = downloadProgress;
            job.Changed += HandleJobChanged;
        }

        private void HandleJobChanged(object sender, EventArgs e) {
            var job = (BackgroundCopyJob)sender;
            // Skipped while the total is 0 to avoid dividing by zero. Multiplying first keeps
            // precision: 150000 of 300000 bytes gives 15000000 / 300000 = 50.
            if (job.BytesTotal > 0) {
                _progress?.Report((int)(job.BytesTransferred * 100 / job.BytesTotal));
            }
            switch (job.State) {
                case JobState.Transferred:
                    job.Changed -= HandleJobChanged;
                    job.Complete();
                    DownloadStateChanged?.Invoke(this, new DownloadStateArgs { State = DownloadState.COMPLETE });
                    break;
                case JobState.Error:
                    job.Changed -= HandleJobChanged;
                    // The error is stored before the event is raised, so a subscriber can read it
                    // through GetDownloadError.
                    _error = new DownloadError(DownloadErrorCodes.TransferError, job.Error.Code, job.Error.Description);
                    job.Cancel();
                    DownloadStateChanged?.Invoke(this, new DownloadStateArgs { State = DownloadState.ERROR });
                    break;
                case JobState.Cancelled:
                    job.Changed -= HandleJobChanged;
                    break;
            }
        }

        private BackgroundCopyJob _job;
        private IProgress<int> _progress;
        private DownloadError _error;

        private static readonly TimeSpan _retryDelay = TimeSpan.FromMinutes(2);
    }
}
