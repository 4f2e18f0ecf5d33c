using System;
using BackgroundCopy;

namespace TorroTro.DownloadUpdates.BITS {
    /// <summary>Drives the BITS job that downloads an update.</summary>
    internal interface IBitsManager {
        /// <summary>Occurs when the download completes or fails.</summary>
        event EventHandler<DownloadStateArgs> DownloadStateChanged;

        /// <summary>Finds a job left by an earlier start under the same name.</summary>
        /// <param name="downloadName">The name of the download.</param>
        /// <returns>The job, or null when there is none.</returns>
        BackgroundCopyJob AnyPreExistingDownloadJobs(string downloadName);

        /// <summary>Determines whether all of the job's bytes are transferred.</summary>
        /// <param name="job">The job.</param>
        /// <returns><c>true</c> if the job is transferred; otherwise, <c>false</c>.</returns>
        bool IsJobStateTransferred(BackgroundCopyJob job);

        /// <summary>Takes over an existing job, completing it when it is transferred and resuming it otherwise.</summary>
        /// <param name="job">The job.</param>
        /// <param name="downloadSettings">The download settings.</param>
        /// <param name="downloadProgress">The download progress, which may be null.</param>
        /// <returns><c>true</c> if the job was taken over; <c>false</c> if a new download must start.</returns>
        bool ResumedExistingDownload(BackgroundCopyJob job, DownloadSettings downloadSettings, IProgress<int> downloadProgress);

        /// <summary>Starts a new job for the download.</summary>
        /// <param name="downloadSettings">The download settings.</param>
        /// <param name="downloadProgress">The download progress, which may be null.</param>
        /// <returns><c>true</c> if the job was started</returns>
        bool DownloadFile(DownloadSettings downloadSettings, IProgress<int> downloadProgress);

        /// <summary>Cancels the download.</summary>
        void CancelDownload();

        /// <summary>Suspends the download.</summary>
        void SuspendDownload();

        /// <summary>Resumes the download.</summary>
        void ResumeDownload();

        /// <summary>Gets the error of the failed download.</summary>
        /// <returns>The error.</returns>
        DownloadError GetDownloadError();
    }
}
