/*
 * Asks the user whether to retry a web request whose server can't be reached, with the title and
 * text the output sets.
 */
using System.Windows;

namespace OutputWebUtils
{
    public static class WebRequestRetryer
    {
        public static void SetErrorText(string title, string body)
        {
            _title = title;
            _body = body;
        }

        /// <summary>
        /// Shows the error text with OK to retry and Cancel; true when the user picks OK.
        /// </summary>
        public static bool RetryRequested()
        {
            return MessageBox.Show(_body, _title, MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.OK;
        }

        private static string _title;
        private static string _body;
    }
}
