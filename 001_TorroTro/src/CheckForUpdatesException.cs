using System;
using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Used to indicate an error with checking for updates</summary>
    /// <seealso cref="Exception" />
    [ExcludeFromCodeCoverage]
    public class CheckForUpdatesException : Exception {
        /// <inheritdoc />
        public CheckForUpdatesException() { }

        /// <inheritdoc />
        public CheckForUpdatesException(string message) : base(message) { }

        /// <inheritdoc />
        public CheckForUpdatesException(string message, Exception innerException) : base(message, innerException) { }
    }
}
