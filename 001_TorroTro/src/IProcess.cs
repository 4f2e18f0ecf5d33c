using System.Diagnostics;

namespace TorroTro {
    /// <summary>Starts processes.</summary>
    internal interface IProcess {
        /// <summary>Starts the specified file with the specified arguments.</summary>
        /// <param name="fileName">The file to run.</param>
        /// <param name="arguments">The command line arguments.</param>
        /// <returns>The started process</returns>
        Process Start(string fileName, string arguments);

        /// <summary>Starts a process from the specified start information.</summary>
        /// <param name="startInfo">The start information.</param>
        /// <returns>The started process</returns>
        Process Start(ProcessStartInfo startInfo);
    }
}
