/*
 * Stand-in for the host program's WPF library, which is not on this machine: the view model of the
 * upload settings dialog that output plug-ins derive from. Each property notifies its change, so
 * the dialog follows what the plug-in sets.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TechSmith.WPF
{
    public class UploadSettingsVm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName { get => _fileName; set => Set(ref _fileName, value); }

        public string WindowTitle { get => _windowTitle; set => Set(ref _windowTitle, value); }

        public bool ShowFileNamePrompt { get => _showFileNamePrompt; set => Set(ref _showFileNamePrompt, value); }

        public bool PromptForSettings { get => _promptForSettings; set => Set(ref _promptForSettings, value); }

        public string OkButtonText { get => _okButtonText; set => Set(ref _okButtonText, value); }

        public string FolderName { get => _folderName; set => Set(ref _folderName, value); }

        public bool DoneLoadingFolders { get => _doneLoadingFolders; set => Set(ref _doneLoadingFolders, value); }

        public virtual RelayCommand OkCommand => null;

        public virtual RelayCommand CancelCommand => null;

        public virtual RelayCommand SelectFolderCommand => null;

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _fileName;
        private string _windowTitle;
        private bool _showFileNamePrompt;
        private bool _promptForSettings;
        private string _okButtonText;
        private string _folderName;
        private bool _doneLoadingFolders;
    }
}
