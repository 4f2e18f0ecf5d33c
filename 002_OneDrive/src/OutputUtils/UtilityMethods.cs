/*
 * Helpers for the sign-in browser window and for naming uploads: one passes an option to the
 * native InternetSetOption call for the whole process, one sets each navigated WebBrowser's COM browser to
 * silent, and one turns a local path into the name offered for upload.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace OutputUtils
{
    public static class UtilityMethods
    {
        public static void SuppressCookiePersistence(Window window)
        {
            // The native call needs a pointer and a size, so the int is copied into unmanaged
            // memory and freed right after the call returns. The option is process-wide, so it
            // takes a null internet handle rather than the window's.
            var suppressCookiePersist = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Int32)));
            Marshal.StructureToPtr(3, suppressCookiePersist, true);
            const int internetOptionSuppressBehavior = 81;
            int dwSize = Marshal.SizeOf(typeof(Int32));
            NativeMethods.InternetSetOption(IntPtr.Zero, internetOptionSuppressBehavior,
                suppressCookiePersist, dwSize);
            Marshal.FreeCoTaskMem(suppressCookiePersist);
        }

        public static void SuppressScriptErrors(WebBrowser browser)
        {
            browser.Navigated += OnScriptSuppressedBrowserNavigated;
        }

        private static void OnScriptSuppressedBrowserNavigated(object sender, NavigationEventArgs e)
        {
            var browser = sender as WebBrowser;
            if (browser != null)
            {
                if (browser.Document is NativeMethods.IOleServiceProvider serviceProvider)
                {
                    var IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                    var IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                    serviceProvider.QueryService(
                        ref IID_IWebBrowserApp,
                        ref IID_IWebBrowser2, out var webBrowser);
                    // Silent is set through late-bound dispatch on every navigation, so each newly
                    // loaded document gets it; if the document does not expose the service
                    // provider interface, nothing changes.
                    webBrowser?.GetType()
                        .InvokeMember(
                            "Silent",
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty,
                            null,
                            webBrowser,
                            new object[] { true });
                }
            }
        }

        public static string GetUploadFileName(string filePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            // GetDirectoryName drops the trailing separator and GetTempPath keeps it, hence the
            // appended backslash; the comparison is exact and case-sensitive, so only files
            // directly in the temp folder match.
            bool tempFile = Path.GetDirectoryName(filePath) + "\\" == Path.GetTempPath();
            // A name such as 'Lesson 1' from a normal folder is kept; a GUID name or a temp file
            // gets its local creation time instead, as year-month-day_hour-minute-second.
            if (!Guid.TryParse(fileName, out _) && !tempFile)
                return fileName;
            FileInfo info = new FileInfo(filePath);
            fileName = info.CreationTime.ToString("yyyy'-'MM'-'dd'_'HH'-'mm'-'ss");
            return fileName;
        }
    }
}
