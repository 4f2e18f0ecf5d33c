using System.IO;

namespace TorroTro.Utilities {
    /// <summary>File system calls, so that they can be replaced.</summary>
    internal interface IFile {
        /// <summary>Determines whether the specified file exists.</summary>
        /// <param name="path">The file to check.</param>
        /// <returns><c>true</c> if the file exists; otherwise, <c>false</c>.</returns>
        bool Exists(string path);

        /// <summary>Opens an existing file for reading.</summary>
        /// <param name="path">The file to open.</param>
        /// <returns>A read-only stream on the file.</returns>
        Stream OpenRead(string path);
    }
}
