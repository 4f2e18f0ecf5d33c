using System;
using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Used to indicate success or failure when downloading an update</summary>
    /// <seealso cref="EventArgs" />
    [ExcludeFromCodeCoverage]
    public sealed class DownloadErrorArgs : EventArgs {
        /// <summary>Gets the result of the download operation.</summary>
        /// <value>The result of the download operation.</value>
        public DownloadError Result { get; }

        /// <summary>Initializes a new instance of the <see cref="DownloadErrorArgs" /> class.</summary>
        /// <param name="result">The result of the download operation.</param>
        public DownloadErrorArgs(DownloadError result) {
            Result = result;
        }
    }
}
