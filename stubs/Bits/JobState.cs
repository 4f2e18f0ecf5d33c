// Stand-in for BITS (see BackgroundCopyManager.cs): the states of a job.
namespace BackgroundCopy {
    /// <summary>The states of a download job.</summary>
    public enum JobState {
        /// <summary>Created or suspended; nothing is transferred.</summary>
        Suspended,

        /// <summary>The file is being transferred.</summary>
        Transferring,

        /// <summary>A transfer failed and is retried after the retry delay.</summary>
        TransientError,

        /// <summary>The transfer failed for good; see <see cref="BackgroundCopyJob.Error" />.</summary>
        Error,

        /// <summary>All bytes are in the temporary file; <see cref="BackgroundCopyJob.Complete" /> moves it to its local name.</summary>
        Transferred,

        /// <summary>Completed: the file stands at its local name.</summary>
        Acknowledged,

        /// <summary>Cancelled: the temporary file is deleted.</summary>
        Cancelled
    }
}
