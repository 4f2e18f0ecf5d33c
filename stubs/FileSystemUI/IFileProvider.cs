/*
 * Stand-in for the host program's file-picker library (see FileSystemFileDialog.cs): the storage a
 * dialog browses, and its items. A null id means the root folder.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FileSystemUI
{
    public interface IFileProvider
    {
        /// <summary>
        /// The item, or null when it can't be read.
        /// </summary>
        Task<FileSystemItem> GetFileInfoAsync(string id);

        /// <summary>
        /// The folder's items, or none when it can't be read.
        /// </summary>
        Task<IEnumerable<FileSystemItem>> GetChildrenAsync(string folderId);
    }

    public class FileSystemItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsFolderType { get; set; }

        public long Size { get; set; }

        /// <summary>
        /// The folder holding the item; null for the root.
        /// </summary>
        public string ParentId { get; set; }

        public override string ToString() => IsFolderType ? "[" + Name + "]" : Name;
    }

    public class FileSystemDialogVm
    {
        public List<FileSystemItem> SelectedItems { get; } = new List<FileSystemItem>();
    }
}
