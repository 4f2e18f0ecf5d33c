using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>
    /// Used to indicate the result of a download operation.
    /// </summary>
    public sealed class DownloadResult {
        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadResult" /> class.
        /// </summary>
        /// <param name="installerPath">The installer path.</param>
        /// <param name="fileHashCode">The file hash code.</param>
        public DownloadResult(string installerPath, string fileHashCode) {
            InstallerPath = installerPath;
            FileHashCode = fileHashCode;
        }

        /// <summary>
        /// Gets the installer path.
        /// </summary>
        /// <value>
        /// The installer path.
        /// </value>
        public string InstallerPath { get; }

        /// <summary>
        /// Gets the file hash code.
        /// </summary>
        /// <value>
        /// The file hash code.
        /// </value>
        public string FileHashCode { get; }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString() {
            return
                $"Download Result:\n" +
                $"  Installer Path: {InstallerPath}\n" +
                $"  File Hash Code: {FileHashCode}\n";
        }
    }
}
