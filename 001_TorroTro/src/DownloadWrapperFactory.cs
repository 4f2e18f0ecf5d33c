/*
 * Gives Updater a new BITS-backed download wrapper for each download it starts.
 */
using TorroTro.DownloadUpdates;

namespace TorroTro {
    internal class DownloadWrapperFactory : IDownloadWrapperFactory {
        public IDownloadWrapper CreateDownloadWrapper() {
            return new BitsDownloadWrapper();
        }
    }
}
