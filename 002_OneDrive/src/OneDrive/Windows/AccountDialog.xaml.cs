/*
 * Shows the signed-in email from stored preferences and offers sign-out.
 */
using System.Windows;
using System.Windows.Controls;

using OneDrive.Authentication;

namespace OneDrive.Windows
{
    /// <summary>
    /// Interaction logic for AccountDialog.xaml
    /// </summary>
    partial class AccountDialog : Window
    {
        private readonly AuthenticationManager _authManager;

        public AccountDialog(AuthenticationManager authManager)
        {
            _authManager = authManager;
            InitializeComponent();
            UsernameLabel.Text = PreferencesManager.Prefs.UserEmail;
        }

        /// <summary>
        /// Clears stored preferences and then signs out; DialogResult true closes the dialog and
        /// makes the account menu loop ask for sign-in again.
        /// </summary>
        private void SignOutButtonClicked(object sender, RoutedEventArgs e)
        {
            PreferencesManager.Reset();
            DialogResult = true;
            _authManager.SignOut();
        }
    }
}
