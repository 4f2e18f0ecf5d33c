/*
 * The sign-in window: a browser on the sign-in service's authorize page, which ends at the
 * redirect address with the authorization code. Closing it first leaves Code null.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;

using OutputUtils;

namespace OneDrive.Windows
{
    class LoginWindow : Window
    {
        public LoginWindow(string authorizeUrl, string redirectUri)
        {
            Title = Properties.Resources.LoginWindowTitle;
            Width = 520;
            Height = 640;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = _browser;
            UtilityMethods.SuppressScriptErrors(_browser);
            _browser.Navigating += (s, e) =>
            {
                if (e.Uri == null || !e.Uri.AbsoluteUri.StartsWith(redirectUri, StringComparison.OrdinalIgnoreCase))
                    return;
                e.Cancel = true;
                Code = HttpUtility.ParseQueryString(e.Uri.Query)["code"];
                Close();
            };
            SourceInitialized += (s, e) => UtilityMethods.SuppressCookiePersistence(this);
            Loaded += (s, e) => _browser.Navigate(authorizeUrl);
        }

        public string Code { get; private set; }

        private readonly WebBrowser _browser = new WebBrowser();
    }
}
