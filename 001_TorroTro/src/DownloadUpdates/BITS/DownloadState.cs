namespace TorroTro.DownloadUpdates.BITS {
    /// <summary>States of a download that <see cref="BitsManager" /> reports</summary>
    internal enum DownloadState {
        /// <summary>The transfer failed; <see cref="IBitsManager.GetDownloadError" /> tells why.</summary>
        ERROR,

        /// <summary>The file is transferred and stands at its local name.</summary>
        COMPLETE
    }
}
