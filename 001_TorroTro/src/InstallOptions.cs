using System;

namespace TorroTro {
    /// <summary>Used to represent a variety of installation options</summary>
    public class InstallOptions {
        /// <summary>Gets the none install option; used for user interactive installation</summary>
        /// <value>The none install option.</value>
        public static InstallOptions None { get; } = new InstallOptions(Array.Empty<string>());

        /// <summary>Gets the quiet install option. Used for silent installs with no UI.</summary>
        /// <value>The quiet install option.</value>
        public static InstallOptions Quiet { get; } = new InstallOptions(_quietFlag, _noRestartFlag, _installedByUpdaterVariable);

        /// <summary>Gets the interactive install option. Used for installs that show UI without restarting.</summary>
        /// <value>The interactive install option.</value>
        public static InstallOptions Interactive { get; } = new InstallOptions(_noRestartFlag, _installedByUpdaterVariable);

        /// <summary>Creates a custom installation option using the specified commands line arguments.</summary>
        /// <param name="options">An array of options that will be used at command line instillation time.</param>
        /// <returns>An <see cref="InstallOptions"/> using the specified options.</returns>
        public static InstallOptions Custom(params string[] options) {
            return new InstallOptions(options);
        }

        private InstallOptions(params string[] options) {
            _options = string.Join(" ", options);
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>Install options as a string</returns>
        public override string ToString() {
            return _options;
        }

        private readonly string _options;

        private const string _quietFlag = "/q";
        private const string _noRestartFlag = "/norestart";
        private const string _installedByUpdaterVariable = "SOLVOFEN_INSTALLED_BY_UPDATER=1";
    }
}
