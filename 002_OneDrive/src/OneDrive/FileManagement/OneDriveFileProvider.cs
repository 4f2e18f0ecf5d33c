/*
 * Lets the file dialogs browse the drive: an item by id and a folder's items, read through the
 * drive API; only folders when made for picking a folder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FileSystemUI;
using Newtonsoft.Json.Linq;

using OneDrive.Authentication;
using OneDrive.Utilities;

namespace OneDrive.FileManagement
{
    class OneDriveFileProvider : IFileProvider
    {
        public OneDriveFileProvider(AuthenticationManager authManager, bool foldersOnly)
        {
            _authManager = authManager;
            _foldersOnly = foldersOnly;
        }

        /// <summary>
        /// The item, or null when it can't be read.
        /// </summary>
        public async Task<FileSystemItem> GetFileInfoAsync(string id)
        {
            string reply = await _authManager.GetAuthenticatedRequestHelper().SendGetRequestAsync(Endpoints.GetItemEndpoint(id));
            return string.IsNullOrEmpty(reply) ? null : ToItem(JObject.Parse(reply));
        }

        public async Task<IEnumerable<FileSystemItem>> GetChildrenAsync(string folderId)
        {
            string reply = await _authManager.GetAuthenticatedRequestHelper().SendGetRequestAsync(Endpoints.GetChildrenEndpoint(folderId));
            if (string.IsNullOrEmpty(reply))
                return Enumerable.Empty<FileSystemItem>();
            return JObject.Parse(reply)["value"].Select(ToItem).Where(item => item.IsFolderType || !_foldersOnly).ToList();
        }

        private static FileSystemItem ToItem(JToken item)
        {
            return new FileSystemItem
            {
                Id = (string)item["id"],
                Name = (string)item["name"],
                IsFolderType = item["folder"] != null,
                Size = (long?)item["size"] ?? 0,
                ParentId = (string)item["parentReference"]?["id"]
            };
        }

        private readonly AuthenticationManager _authManager;
        private readonly bool _foldersOnly;
    }
}
