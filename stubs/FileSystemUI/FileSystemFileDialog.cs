/*
 * Stand-in for the host program's file-picker library, which is not on this machine: a plain
 * window listing the current folder of an IFileProvider, opening a folder on double-click or going
 * up, with OK and Cancel. In folder mode it lists folders and OK picks the selected folder, or the
 * open one when none is selected; in file mode OK picks the selected files.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FileSystemUI
{
    public class FileSystemFileDialog : Window
    {
        public enum DialogMode
        {
            Folder,
            File
        }

        public enum FileDialogResult
        {
            OK,
            Cancel
        }

        public FileSystemFileDialog(IFileProvider fileProvider, string userEmail, string startFolderId, bool startAtRoot)
        {
            _fileProvider = fileProvider;
            Title = userEmail;
            Width = 480;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(MakeButton("Up", () => OpenFolder(_currentFolder?.ParentId)));
            buttons.Children.Add(MakeButton("OK", Accept));
            buttons.Children.Add(MakeButton("Cancel", Close));
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel.SetDock(_folderLabel, Dock.Top);
            _list.MouseDoubleClick += (s, e) =>
            {
                if (_list.SelectedItem is FileSystemItem item && item.IsFolderType)
                    OpenFolder(item.Id);
            };
            var panel = new DockPanel { Margin = new Thickness(12) };
            panel.Children.Add(_folderLabel);
            panel.Children.Add(buttons);
            panel.Children.Add(_list);
            Content = panel;

            Loaded += (s, e) => OpenFolder(startAtRoot ? null : startFolderId);
        }

        public SelectionMode FileSelectionMode
        {
            get => _list.SelectionMode;
            set => _list.SelectionMode = value;
        }

        public DialogMode FileDialogMode { get; set; } = DialogMode.File;

        public FileDialogResult Result { get; private set; } = FileDialogResult.Cancel;

        public FileSystemDialogVm ViewModel { get; } = new FileSystemDialogVm();

        private async void OpenFolder(string folderId)
        {
            var folder = await _fileProvider.GetFileInfoAsync(folderId);
            if (folder == null)
                return;
            _currentFolder = folder;
            _folderLabel.Text = folder.Name;
            var items = await _fileProvider.GetChildrenAsync(folder.Id);
            _list.ItemsSource = items.Where(item => FileDialogMode == DialogMode.File || item.IsFolderType).ToList();
        }

        private void Accept()
        {
            var picked = _list.SelectedItems.Cast<FileSystemItem>().Where(item => item.IsFolderType == (FileDialogMode == DialogMode.Folder)).ToList();
            if (FileDialogMode == DialogMode.Folder && picked.Count == 0 && _currentFolder != null)
                picked.Add(_currentFolder);
            if (picked.Count == 0)
                return;
            ViewModel.SelectedItems.AddRange(picked);
            Result = FileDialogResult.OK;
            Close();
        }

        private static Button MakeButton(string text, System.Action click)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
            button.Click += (s, e) => click();
            return button;
        }

        private readonly IFileProvider _fileProvider;
        private readonly ListBox _list = new ListBox();
        private readonly TextBlock _folderLabel = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        private FileSystemItem _currentFolder;
    }
}
