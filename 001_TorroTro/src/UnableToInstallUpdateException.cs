using System;
using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Used to indicate an issue with installing an update</summary>
    /// <seealso cref="Exception" />
    [ExcludeFromCodeCoverage]
    public class UnableToInstallUpdateException : Exception {
        /// <inheritdoc />
        public UnableToInstallUpdateException() { }

        /// <inheritdoc />
        public UnableToInstallUpdateException(string message) : base(message) { }

        /// <inheritdoc />
        public UnableToInstallUpdateException(string message, Exception innerException) : base(message, innerException) { }
    }
}
