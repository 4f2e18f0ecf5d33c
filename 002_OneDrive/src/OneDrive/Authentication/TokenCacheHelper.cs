/*
 * Keeps the sign-in tokens in a file in the add-in's settings folder, so that the output and the
 * import, and later runs, sign in silently.
 */
using System;
using System.IO;

using Newtonsoft.Json;

namespace OneDrive.Authentication
{
    class TokenCache
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresOn { get; set; }
    }

    static class TokenCacheHelper
    {
        public static void SetCachePath(string directory)
        {
            _cacheFilePath = Path.Combine(directory, CacheFileName);
        }

        /// <summary>
        /// The cached tokens; empty ones when nothing is cached.
        /// </summary>
        public static TokenCache Load()
        {
            if (!File.Exists(_cacheFilePath))
                return new TokenCache();
            return JsonConvert.DeserializeObject<TokenCache>(File.ReadAllText(_cacheFilePath)) ?? new TokenCache();
        }

        public static void Save(TokenCache tokens)
        {
            File.WriteAllText(_cacheFilePath, JsonConvert.SerializeObject(tokens));
        }

        public static void Clear()
        {
            File.Delete(_cacheFilePath);
        }

        private const string CacheFileName = "OneDriveTokenCache.json";
        private static string _cacheFilePath;
    }
}
