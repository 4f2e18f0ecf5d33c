/*
 * View model for the upload settings dialog, shown both from the options menu and before an
 * upload. It starts from the stored upload folder, falling back to the root folder, and resolves
 * that folder's name asynchronously; the folder and prompt choices reach stored preferences only
 * when OK is pressed.
 */
using System.Linq;
using TechSmith.WPF;

namespace OneDrive
{
    class OneDriveUploadSettingsVm : UploadSettingsVm
    {
        public OneDriveUploadSettingsVm(bool promptForFileName, string fileName, FileManagement.OneDriveFileProvider fileProvider)
        {
            // When both ids are null they compare equal below, so the root branch is taken.
            _selectedFolderId = PreferencesManager.Prefs.UploadFolderId ?? PreferencesManager.Prefs.RootFolderId;
            _fileProvider = fileProvider;
            FileName = fileName;
            WindowTitle = promptForFileName ? Properties.Resources.UploadingWindowTitle : Properties.Resources.UploadSettingDialogTitle;
            ShowFileNamePrompt = promptForFileName;
            PromptForSettings = PreferencesManager.Prefs.PromptForSettings;
            OkButtonText = promptForFileName ? Properties.Resources.ButtonTextUpload : Properties.Resources.ButtonTextOk;
            FolderName = Properties.Resources.LoadingFoldersTempString;
            if (_selectedFolderId == PreferencesManager.Prefs.RootFolderId)
            {
                FolderName = Properties.Resources.RootFolderName;
                DoneLoadingFolders = true;
            }
            else
            {
                // Started from the constructor without waiting; FolderName shows the loading text
                // until the lookup finishes.
                GetSelectedFolderInfo();
            }
        }

        public bool ShowDialog()
        {
            // The dialog reference is kept so the commands can close it through DialogResult, and
            // cleared once it closes.
            _uploadDialog = new UploadSettingsDialog(this);
            _uploadDialog.Closed += (s, a) => { _uploadDialog = null; };
            return _uploadDialog.ShowDialog() == true;
        }

        private async void GetSelectedFolderInfo()
        {
            var selectedFolder = await _fileProvider.GetFileInfoAsync(_selectedFolderId);
            // A null result or a non-folder item falls back to the root folder; that fallback is
            // saved only if the user then presses OK.
            if (selectedFolder != null && selectedFolder.IsFolderType)
            {
                FolderName = selectedFolder.Name;
            }
            else
            {
                // Folder no longer exists or inaccessible so reset to root folder
                _selectedFolderId = PreferencesManager.Prefs.RootFolderId;
                FolderName = Properties.Resources.RootFolderName;
            }

            DoneLoadingFolders = true;
        }

        public override RelayCommand OkCommand
        {
            get =>
            new RelayCommand(unused =>
            {
                // Preferences are written before DialogResult is set, since setting it closes the
                // dialog and ShowDialog then returns true to the caller.
                PreferencesManager.Prefs.UploadFolderId = _selectedFolderId;
                PreferencesManager.Prefs.PromptForSettings = PromptForSettings;
                PreferencesManager.Write();
                _uploadDialog.DialogResult = true;
            });
        }

        public override RelayCommand CancelCommand
        {
            get =>
                new RelayCommand(unused =>
                {
                    _uploadDialog.DialogResult = false;
                });
        }

        public override RelayCommand SelectFolderCommand
        {
            get =>
                new RelayCommand(unused =>
                {
                    // The picker starts at the current folder and is owned by the upload dialog;
                    // only an OK result changes the selection, taking the first selected item.
                    var dlg = new FileSystemUI.FileSystemFileDialog(_fileProvider, PreferencesManager.Prefs.UserEmail, _selectedFolderId, false)
                    {
                        Owner = _uploadDialog,
                        FileSelectionMode = System.Windows.Controls.SelectionMode.Single,
                        FileDialogMode = FileSystemUI.FileSystemFileDialog.DialogMode.Folder
                    };
                    dlg.ShowDialog();
                    if (dlg.Result == FileSystemUI.FileSystemFileDialog.FileDialogResult.OK)
                    {
                        var newFolder = dlg.ViewModel.SelectedItems.First();
                        FolderName = newFolder.Name;
                        _selectedFolderId = newFolder.Id;
                    }
                });
        }

        private string _selectedFolderId;
        private readonly OneDrive.FileManagement.OneDriveFileProvider _fileProvider;
        private UploadSettingsDialog _uploadDialog;
    }
}
