using System;

namespace TorroTro.DownloadUpdates.BITS {
    internal sealed class DownloadStateArgs : EventArgs {
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public DownloadState State { get; set; }
    }
}
