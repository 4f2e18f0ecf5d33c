using System;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace TorroTro.Utilities {
    /// <summary>Computes and checks the hashes of files.</summary>
    internal class HashUtility : IHashUtility {
        /// <summary>Initializes a new instance of the <see cref="HashUtility" /> class.</summary>
        /// <param name="file">The file system calls used to read the files.</param>
        public HashUtility(IFile file) {
            _file = file;
        }

        /// <summary>Throws <see cref="InvalidHashException" /> when the file's SHA-1 hash differs from the expected one.</summary>
        /// <param name="fileName">The file to check.</param>
        /// <param name="expectedHash">The expected SHA-1 hash as a hex string.</param>
        public async Task AssertFileHasExpectedSHA1HashAsync(string fileName, string expectedHash) {
            string actualHash = await GetSHA1HashAsync(fileName);
            if (!string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidHashException($"The SHA-1 hash of {fileName} is {actualHash}, not {expectedHash}.");
            }
        }

        /// <summary>Gets the file's SHA-1 hash.</summary>
        /// <param name="fileName">The file to hash.</param>
        /// <returns>The hash as an upper case hex string.</returns>
        public Task<string> GetSHA1HashAsync(string fileName) => GetHashAsync(fileName, SHA1.Create());

        /// <summary>Gets the file's SHA-256 hash.</summary>
        /// <param name="fileName">The file to hash.</param>
        /// <returns>The hash as an upper case hex string.</returns>
        public Task<string> GetSHA256HashAsync(string fileName) => GetHashAsync(fileName, SHA256.Create());

        private Task<string> GetHashAsync(string fileName, HashAlgorithm algorithm) {
            return Task.Run(() => {
                using (algorithm)
                using (var stream = _file.OpenRead(fileName)) {
                    return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty);
                }
            });
        }

        private readonly IFile _file;
    }
}
