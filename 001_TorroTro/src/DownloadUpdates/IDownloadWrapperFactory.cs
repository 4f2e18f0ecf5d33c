
namespace TorroTro.DownloadUpdates {
    /// <summary>
    /// Defines an implemented class's responsibility to provide a way to create wrappers for use when
    /// downloading.
    /// </summary>
    internal interface IDownloadWrapperFactory {
        /// <summary>
        /// Creates the download wrapper.
        /// </summary>
        /// <returns>An implemented download wrapper</returns>
        IDownloadWrapper CreateDownloadWrapper();
    }
}
