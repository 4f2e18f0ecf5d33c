/*
 * Holds the library's name and version strings as compile-time constants.
 */
namespace TorroTro.Properties {
    internal class VersionConstants {
        public const string CompanyName = "ObsaDex Corporation";
        public const string ProductName = "TorroTro";
        public const string CurrentVersion = "100.0.0.555";
    }
}
