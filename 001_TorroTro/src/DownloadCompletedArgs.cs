using System;

namespace TorroTro {
    /// <summary>Used to report a completed download</summary>
    /// <seealso cref="EventArgs" />
    public sealed class DownloadCompletedArgs : EventArgs {
        /// <summary>Gets or sets the result of the download operation.</summary>
        /// <value>The result of the download operation.</value>
        public DownloadResult Result { get; set; }
    }
}
