using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Report indicating success or failure from downloading an update</summary>
    [ExcludeFromCodeCoverage]
    public sealed class DownloadError {
        /// <summary>Gets the download error code.</summary>
        /// <value>The download error code.</value>
        public DownloadErrorCodes DownloadErrorCode { get; }

        /// <summary>Gets or sets the API error code.</summary>
        /// <value>The API error code.</value>
        public int ApiErrorCode { get; set; }

        /// <summary>Gets or sets the non localized error message.</summary>
        /// <value>The non localized error message.</value>
        public string NonLocalizedErrorMessage { get; set; } = string.Empty;

        /// <summary>Initializes a new instance of the <see cref="DownloadError" /> class.</summary>
        /// <param name="errorCode">The download error code or reason for the error.</param>
        /// <param name="apiCode">The API error code from BITS or Thunderbird.</param>
        /// <param name="msg">The non localized error message.</param>
        public DownloadError(DownloadErrorCodes errorCode, int apiCode, string msg) {
            DownloadErrorCode = errorCode;
            ApiErrorCode = apiCode;
            NonLocalizedErrorMessage = msg;
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString() {
            return
                $"Download Error Info:\n" +
                $"  Download Error Code: {DownloadErrorCode} - {IntToHexString((int)DownloadErrorCode)}\n" +
                $"  Api Error Code: {IntToHexString(ApiErrorCode)}\n" +
                $"  Non-localized Error Message: {NonLocalizedErrorMessage}\n";
        }

        /// <summary>Convert integer to a hex string</summary>
        /// <param name="value">The value.</param>
        /// <returns>This value has prepended a prefix of 0x followed by value converted to hex</returns>
        ///
        [ExcludeFromCodeCoverage]
        private string IntToHexString(int value) {
            return "0x" + value.ToString("X");
        }
    }
}
