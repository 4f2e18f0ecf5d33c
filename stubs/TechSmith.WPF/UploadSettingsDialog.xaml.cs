/*
 * Stand-in for the host program's WPF library (see UploadSettingsVm.cs): the upload settings dialog,
 * showing the view model it is given.
 */
using System.Windows;

namespace TechSmith.WPF
{
    public partial class UploadSettingsDialog : Window
    {
        public UploadSettingsDialog(UploadSettingsVm vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
