/*
 * Checks before an upload that the stored upload folder (the root when none is stored) exists and
 * holds no item of the upload's name; when a check fails it tells the user and returns false.
 */
using System.Threading.Tasks;
using System.Windows;

using Newtonsoft.Json.Linq;

using OneDrive.Authentication;
using OneDrive.Utilities;

namespace OneDrive
{
    class UploadVerifier
    {
        public UploadVerifier(AuthenticationManager authManager)
        {
            _authManager = authManager;
        }

        public async Task<bool> EnsureUploadFileNameDoesNotExistAsync(string fileName)
        {
            string endpoint = Endpoints.GetChildByNameEndpoint(PreferencesManager.Prefs.UploadFolderId, fileName);
            if (string.IsNullOrEmpty(await _authManager.GetAuthenticatedRequestHelper().SendGetRequestAsync(endpoint)))
                return true;
            ShowError(Properties.Resources.ErrorFileExistsTitle, Properties.Resources.ErrorFileExistsBody);
            return false;
        }

        public async Task<bool> EnsureUploadFolderExistsAsync()
        {
            string endpoint = Endpoints.GetItemEndpoint(PreferencesManager.Prefs.UploadFolderId);
            string reply = await _authManager.GetAuthenticatedRequestHelper().SendGetRequestAsync(endpoint);
            if (!string.IsNullOrEmpty(reply) && JObject.Parse(reply)["folder"] != null)
                return true;
            ShowError(Properties.Resources.ErrorFolderNotFoundHeader, Properties.Resources.ErrorFolderNotFoundBody);
            return false;
        }

        private static void ShowError(string title, string body)
        {
            MessageBox.Show(body, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private readonly AuthenticationManager _authManager;
    }
}
