using System;
using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Used to represent the results of checking for a new update</summary>
    public class UpdateResponse {
        /// <summary>Release notes URL for the next update.</summary>
        /// <value>The release notes URL.</value>
        public Uri ReleaseNotesURL { get; set; }

        /// <summary>Gets or sets the version of the next (new) update to download and install.</summary>
        /// <value>The next update version.</value>
        public Version NextVersion { get; set; }

        /// <summary>Gets or sets the current version of the product that was sent to the update api during checking for updates.</summary>
        /// <value>The current product version.</value>
        public Version CurrentVersion { get; set; }

        /// <summary>Gets or sets the file hash code.</summary>
        /// <value>The file hash code.</value>
        internal string FileHashCode { get; set; }

        /// <summary>Gets or sets the download link. This specifies the SSL URI for the installer.</summary>
        /// <value>The download link.</value>
        internal Uri DownloadLink { get; set; }

        /// <summary>Gets or sets the name of the product that was sent to the update api during checking for updates.</summary>
        /// <value>The name of the product.</value>
        internal string Product { get; set; }

        /// <summary>Determines whether the product is currently up to date.</summary>
        /// <returns>True if the product is up to date; otherwise, false</returns>
        public bool IsUpToDate() {
            return NextVersion == null || NextVersion.CompareTo(CurrentVersion) <= 0;
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString() {
            return
                $"Update Response:\n" +
                $"  Next Version: {NextVersion}\n" +
                $"  Current Version: {CurrentVersion}\n" +
                $"  Release Notes URL: {ReleaseNotesURL}\n" +
                $"  Is Up-to-date: {IsUpToDate()}\n" +
                $"  Download Link: {DownloadLink}\n" +
                $"  File Hash Code: {FileHashCode}\n" +
                $"  Product: {Product}\n";
        }
    }
}
