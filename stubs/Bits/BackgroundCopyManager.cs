// Stand-in for Windows' Background Intelligent Transfer Service (BITS), which is a Windows service
// reached through COM and is not on this machine. It keeps the jobs that the process creates, for
// as long as the process lives.
using System.Collections.Generic;
using System.Linq;

namespace BackgroundCopy {
    /// <summary>Creates and lists the download jobs.</summary>
    public static class BackgroundCopyManager {
        /// <summary>Creates a suspended download job.</summary>
        /// <param name="displayName">The job's name.</param>
        /// <returns>The new job.</returns>
        public static BackgroundCopyJob CreateJob(string displayName) {
            var job = new BackgroundCopyJob(displayName);
            lock (_jobs) {
                _jobs.Add(job);
            }
            return job;
        }

        /// <summary>Lists the jobs that are neither cancelled nor completed.</summary>
        /// <returns>The jobs.</returns>
        public static IList<BackgroundCopyJob> EnumJobs() {
            lock (_jobs) {
                _jobs.RemoveAll(job => job.State == JobState.Cancelled || job.State == JobState.Acknowledged);
                return _jobs.ToList();
            }
        }

        private static readonly List<BackgroundCopyJob> _jobs = new List<BackgroundCopyJob>();
    }
}
