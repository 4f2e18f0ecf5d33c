/*
 * Addresses of the drive API and the sign-in service. Each service's base address comes from an
 * environment variable, ONEDRIVE_API_URL and ONEDRIVE_SIGNIN_URL, and defaults to the real
 * service. A null item or folder id means the drive's root folder.
 */
using System;

namespace OneDrive.Utilities
{
    static class Endpoints
    {
        public static string ApiBaseUrl => Setting("ONEDRIVE_API_URL", "https://graph.microsoft.com") + "/v1.0";

        public static string SignInBaseUrl => Setting("ONEDRIVE_SIGNIN_URL", "https://login.microsoftonline.com") + "/common/oauth2";

        public static string AuthorizeEndpoint => SignInBaseUrl + "/v2.0/authorize";

        public static string TokenEndpoint => SignInBaseUrl + "/v2.0/token";

        /// <summary>
        /// Where the sign-in page sends the browser with the code; the sign-in window stops there.
        /// </summary>
        public static string RedirectUri => SignInBaseUrl + "/nativeclient";

        public static string MeEndpoint => ApiBaseUrl + "/me";

        public static string DriveEndpoint => MeEndpoint + "/drive";

        public static string RootEndpoint => DriveEndpoint + "/root";

        public static string GetItemEndpoint(string itemId) => DriveEndpoint + "/items/" + (itemId ?? "root");

        public static string GetChildrenEndpoint(string folderId) => GetItemEndpoint(folderId) + "/children";

        public static string GetChildByNameEndpoint(string folderId, string name) => GetItemEndpoint(folderId) + ":/" + Uri.EscapeDataString(name);

        public static string GetContentEndpoint(string itemId) => GetItemEndpoint(itemId) + "/content";

        public static string CreateUploadSessionEndpoint(string folderId, string fileName) => GetChildByNameEndpoint(folderId, fileName) + ":/createUploadSession";

        public static string GetCreateLinkEndpoint(string itemId) => GetItemEndpoint(itemId) + "/createLink";

        private static string Setting(string name, string defaultValue)
        {
            return (Environment.GetEnvironmentVariable(name) ?? defaultValue).TrimEnd('/');
        }
    }
}
