/*
 * Stored add-in settings, kept in an XML file in the add-in's settings folder and reached through
 * a static wrapper that must be initialised before Prefs, Write or Reset are used.
 */
namespace OneDrive
{
    public class Preferences
    {
        public string UserEmail { get; set; }
        public string UploadFolderId { get; set; }
        public string RootFolderId { get; set; }
        /// <summary>
        /// Starts true, so uploads prompt for settings until the user turns it off.
        /// </summary>
        public bool PromptForSettings { get; set; } = true;
    }

    static class PreferencesManager
    {
        public static void Initialize(string preferencesDir)
        {
            _prefManager = new OutputUtils.PreferencesManager<Preferences>(System.IO.Path.Combine(preferencesDir, XmlFileName));
        }

        public static bool Write()
        {
            return _prefManager.Write();
        }

        public static void Reset()
        {
            _prefManager.ResetPreferences();
        }

        public static Preferences Prefs => _prefManager.Preferences;

        private const string XmlFileName = "OneDrivePreferences.xml";
        private static OutputUtils.PreferencesManager<Preferences> _prefManager;
    }
}
