using System;
using System.IO;

namespace TorroTro.DownloadUpdates {
    internal sealed class DownloadSettings {
        /// <summary>Gets or sets the options.</summary>
        /// <value>The options.</value>
        public DownloadOptions Options { get; set; }

        /// <summary>Gets the response from the UpdateResponse returned by CheckForUpdates.</summary>
        /// <value>The download response from the UpdateResponse.</value>
        public UpdateResponse Response { get; set; }

        /// <summary>Gets or sets the name of the download.</summary>
        /// <value>The name of the download.</value>
        public string DownloadName { get; set; }

        /// <summary>Gets the download file name. </summary>
        /// <value>The download file name.</value>
        public string DownloadFileName { get; set; }

        /// <summary>Initializes a new instance of the <see cref="DownloadSettings" /> class.</summary>
        /// <param name="options">The download options.</param>
        /// <param name="response">The response from the UpdateResponse returned by CheckForUpdates.</param>
        /// <exception cref="ArgumentException">response.</exception>
        /// <inheritdoc />
        public DownloadSettings(DownloadOptions options, UpdateResponse response) {
            if (!IsResponseDownloadable(response)) {
                throw new ArgumentException("Missing or invalid fields.", nameof(response));
            }
            Options = options;
            Response = response;
        }

        /// <summary>
        /// Determines whether [is response downloadable] [the specified response].
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>
        ///   <c>true</c> if [is response downloadable] [the specified response]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsResponseDownloadable(UpdateResponse response) {
            if (response == null) {
                return false;
            }
            if (string.IsNullOrWhiteSpace(response.FileHashCode)) {
                return false;
            }

            if (string.IsNullOrWhiteSpace(response.Product)) {
                return false;
            }

            if (response.DownloadLink == null) {
                return false;
            }

            if (response.NextVersion == null || response.NextVersion == new Version()) {
                return false;
            }

            if (response.DownloadLink.Scheme != Uri.UriSchemeHttps && response.DownloadLink.Scheme != Uri.UriSchemeFile) {
                return false;
            }

            if (response.DownloadLink.Scheme == Uri.UriSchemeFile && !File.Exists(response.DownloadLink.LocalPath)) {
                return false;
            }

            return true;
        }
    }
}
