using System;
using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Used to indicate that an update is invalid due to an unexpected hash.</summary>
    /// <seealso cref="Exception" />
    [ExcludeFromCodeCoverage]
    public class InvalidHashException : Exception {
        /// <inheritdoc />
        public InvalidHashException() { }

        /// <inheritdoc />
        public InvalidHashException(string message) : base(message) { }

        /// <inheritdoc />
        public InvalidHashException(string message, Exception innerException) : base(message, innerException) { }
    }
}
