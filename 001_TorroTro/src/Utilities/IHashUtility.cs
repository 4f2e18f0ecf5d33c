/*
 * Awaitable file-hashing contract whose getters return each digest as a string.
 */
using System.Threading.Tasks;

namespace TorroTro.Utilities
{
    interface IHashUtility
    {
        /// <summary>
        /// Returns no value, so callers learn the outcome only from how the task completes.
        /// </summary>
        Task AssertFileHasExpectedSHA1HashAsync(string fileName, string expectedHash);
        Task<string> GetSHA1HashAsync(string fileName);
        Task<string> GetSHA256HashAsync(string fileName);
    }
}
