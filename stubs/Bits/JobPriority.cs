// Stand-in for BITS (see BackgroundCopyManager.cs): the priority of a job.
namespace BackgroundCopy {
    /// <summary>How urgent a job is; a foreground job gets more of the network.</summary>
    public enum JobPriority {
        /// <summary>Transferred in the foreground.</summary>
        Foreground,

        /// <summary>Transferred in the background, as network use allows.</summary>
        Normal
    }
}
