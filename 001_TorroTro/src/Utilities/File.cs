using System.IO;

namespace TorroTro.Utilities {
    /// <summary>File system calls through <see cref="System.IO.File" />.</summary>
    internal class File : IFile {
        /// <inheritdoc />
        public bool Exists(string path) => System.IO.File.Exists(path);

        /// <inheritdoc />
        public Stream OpenRead(string path) => System.IO.File.OpenRead(path);
    }
}
