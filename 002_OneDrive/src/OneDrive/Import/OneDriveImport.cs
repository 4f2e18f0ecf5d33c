/*
 * Import module that brings files from the cloud drive into the host. ImportAsync signs in through
 * its own AuthenticationManager (the token cache is shared with the output), lets the user pick
 * files in the drive, and downloads each into a local folder, reporting progress to the host and
 * handing back the local paths. A file over the size limit, a failed download or a folder that
 * can't be written to is reported to the user and left out; cancelling imports nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using FileSystemUI;
using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Import;

using OneDrive.Authentication;
using OneDrive.FileManagement;
using OneDrive.Utilities;
using OutputWebUtils;

namespace OneDrive.Import
{
    public class OneDriveImport : TechSmithImport, IDisposable
    {
        public OneDriveImport(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId) : base(
            plugin, appContextProvider, moduleId)
        {
            // OneDrivePlugin builds the output first, which has already pointed the preferences and
            // the token cache at the same settings folder.
            _authManager = new AuthenticationManager(PluginContext);
        }

        public void Dispose()
        {
            _authManager.Dispose();
        }

        protected override async Task<IEnumerable<string>> ImportAsync(IImportListener listener, CancellationToken cancelToken)
        {
            if (!await _authManager.SignIn())
                return new List<string>();
            var picked = PickFiles();
            if (picked.Count == 0)
                return new List<string>();
            return await DownloadFilesAsync(_authManager.GetAuthenticatedRequestHelper(), picked, Path.Combine(Path.GetTempPath(), ImportFolderName), listener, cancelToken);
        }

        /// <summary>
        /// Downloads the items into the folder; the paths of those downloaded, or none when cancelled.
        /// </summary>
        internal async Task<List<string>> DownloadFilesAsync(RequestHelper requestHelper, IList<FileSystemItem> items, string folder, IImportListener listener, CancellationToken cancelToken)
        {
            var paths = new List<string>();
            long totalBytes = Math.Max(1, items.Sum(item => item.Size));
            long doneBytes = 0;
            foreach (var item in items)
            {
                if (item.Size > MaxImportSize)
                {
                    ShowImportError(string.Format(Properties.Resources.ErrorImportFailedReasonLimit, MaxImportSizeText));
                    continue;
                }
                string path = Path.Combine(folder, item.Name);
                using (var source = await requestHelper.SendGetStreamRequestAsync(Endpoints.GetContentEndpoint(item.Id)))
                {
                    if (source == null)
                    {
                        ShowImportError(Properties.Resources.ErrorImportFailedReasonInternet);
                        continue;
                    }
                    try
                    {
                        Directory.CreateDirectory(folder);
                        using (var target = File.Create(path))
                        {
                            var buffer = new byte[81920];
                            int read;
                            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancelToken)) > 0)
                            {
                                await target.WriteAsync(buffer, 0, read, cancelToken);
                                doneBytes += read;
                                listener.ReportImportProgress((int)(doneBytes * 100 / totalBytes));
                            }
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        ShowImportError(string.Format(Properties.Resources.ErrorImportFailedReasonPermission, folder));
                        continue;
                    }
                    catch (OperationCanceledException)
                    {
                        File.Delete(path);
                        return new List<string>();
                    }
                }
                paths.Add(path);
            }
            return paths;
        }

        private List<FileSystemItem> PickFiles()
        {
            var dlg = new FileSystemFileDialog(new OneDriveFileProvider(_authManager, false), PreferencesManager.Prefs.UserEmail, PreferencesManager.Prefs.RootFolderId, true)
            {
                FileSelectionMode = SelectionMode.Extended,
                FileDialogMode = FileSystemFileDialog.DialogMode.File
            };
            new WindowInteropHelper(dlg).Owner = PluginContext.GetParentWindowHwnd();
            dlg.ShowDialog();
            return dlg.Result == FileSystemFileDialog.FileDialogResult.OK ? dlg.ViewModel.SelectedItems : new List<FileSystemItem>();
        }

        private static void ShowImportError(string reason)
        {
            string message = Properties.Resources.ErrorImportFailedHeader + Environment.NewLine
                + Properties.Resources.ErrorImportFailedReasonHeader + ": " + reason;
            MessageBox.Show(message, Properties.Resources.ErrorImportFormTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private const string ImportFolderName = "OneDrive Import";
        private const long MaxImportSize = 10737418240;
        private const string MaxImportSizeText = "10 GB";

        private readonly AuthenticationManager _authManager;
    }
}
