namespace TorroTro {
    /// <summary>Reasons a download of an update can fail</summary>
    public enum DownloadErrorCodes {
        /// <summary>The download API could not be started.</summary>
        DownloadApiError,

        /// <summary>The downloaded file's hash is not the one the update server gave.</summary>
        InvalidHashcodeError,

        /// <summary>BITS reported an error while transferring the file.</summary>
        TransferError
    }
}
