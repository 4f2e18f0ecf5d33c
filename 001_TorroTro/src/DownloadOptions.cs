using System;
using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Used to encapsulate download preferences</summary>
    public sealed class DownloadOptions {
        /// <summary>Gets the download location's full path on the file system.</summary>
        /// <value>The download location's full path.</value>
        public string DownloadLocation { get; }

        /// <summary>Gets a value indicating whether or not the update is to be given a higher priority for downloading putting it over other lower priority downloads.</summary>
        /// <value><c>true</c> if the update has high priority; otherwise, <c>false</c>.</value>
        public bool HighPriority { get; }

        /// <summary>Gets a value indicating whether to continue downloading in the background on a metered connection.</summary>
        /// <value><c>true</c> if download continues downloading in the background on a metered connection; otherwise, <c>false</c>.</value>
        public bool AllowDownloadingOverMeteredConnection { get; }

        /// <summary>Gets the proxy list.</summary>
        /// <value>The proxy list.</value>
        public string ProxyList { get; set; } = string.Empty;

        /// <summary>Specifies whether to wait 2 minutes before retrying a connection after a transient file error occurs during an upload</summary>
        /// <value><c>true</c> to disable automatic retry; otherwise, <c>false</c> to enable automatic retry.</value>
        public bool DisableAutomaticRetry { get; set; }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString() {
            return
                $"Download Options:\n" +
                $"  Download Location: {DownloadLocation}\n" +
                $"  High Priority: {HighPriority}\n" +
                $"  Allow Download Over Metered Connection: {AllowDownloadingOverMeteredConnection}\n" +
                $"  Disable Automatic Retry: {DisableAutomaticRetry}\n" +
                $"  Proxy List: {ProxyList}\n";
        }

        /// <summary>Initializes a new instance of the <see cref="DownloadOptions" /> class.</summary>
        /// <param name="downloadFolder">The folder to save the downloaded installer</param>
        /// <exception cref="ArgumentException">downloadFolder</exception>
        public DownloadOptions(string downloadFolder) {
            if (string.IsNullOrWhiteSpace(downloadFolder)) {
                throw new ArgumentException(nameof(downloadFolder));
            }
            DownloadLocation = downloadFolder;
        }

        /// <summary>Initializes a new instance of the <see cref="DownloadOptions"/> class.</summary>
        /// <param name="downloadFolder">The folder to save the downloaded installer</param>
        /// <param name="highPriority">if true, give the download a higher priority</param>
        /// <param name="allowDownloadingOverMeteredConnection">If true, continue the download off-foreground</param>
        /// <exception cref="ArgumentException">downloadFolder</exception>
        public DownloadOptions(string downloadFolder, bool highPriority, bool allowDownloadingOverMeteredConnection) : this(downloadFolder) {
            HighPriority = highPriority;
            AllowDownloadingOverMeteredConnection = allowDownloadingOverMeteredConnection;
        }
    }
}
