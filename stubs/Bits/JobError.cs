// Stand-in for BITS (see BackgroundCopyManager.cs): why a job failed.
namespace BackgroundCopy {
    /// <summary>The error that stopped a job.</summary>
    public sealed class JobError {
        internal JobError(int code, string description) {
            Code = code;
            Description = description;
        }

        /// <summary>Gets the HRESULT of the failure.</summary>
        public int Code { get; }

        /// <summary>Gets the description of the failure.</summary>
        public string Description { get; }
    }
}
