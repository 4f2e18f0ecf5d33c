/*
 * Output module that sends one rendered file to the cloud drive. OutputAsync runs the whole path:
 * size check, sign-in through the shared AuthenticationManager, a name taken from the local path,
 * an optional settings dialog, a loop that re-prompts until the name is free, a folder check, and
 * then Uploader does the chunked upload and builds the result. The settings dialog reads and
 * writes the static PreferencesManager, whose stored folder id the upload then uses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Http;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Interop;

using OutputUtils;

using TechSmith.ExtensibilityFramework;
using TechSmith.ExtensibilityFramework.Plugins;
using TechSmith.ExtensibilityFramework.Plugins.Output;

using Newtonsoft.Json.Linq;

using TechSmith.WPF;

using OneDrive.Authentication;
using OneDrive.FileManagement;
using OneDrive.Utilities;

namespace OneDrive
{
    public class OneDriveOutput : TechSmithOutput, IDisposable
    {
        public OneDriveOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId) : base(
            plugin, appContextProvider, moduleId)
        {
            // Initialize must run before anything reads PreferencesManager.Prefs, including the
            // settings dialog and the upload, because Prefs goes through the manager created here.
            PreferencesManager.Initialize(SettingsDirectory);
            TokenCacheHelper.SetCachePath(SettingsDirectory);
            _authManager = new AuthenticationManager(PluginContext);
            OutputWebUtils.WebRequestRetryer.SetErrorText(Properties.Resources.ErrorConnectingToServerTitle, Properties.Resources.ErrorConnectingToServerBody);
        }

        public override bool CanCancel => true;

        public override bool CanReportProgress => true;

        public override bool CanShowOptions => true;

        /// <summary>
        /// Only one file per run is handled; OutputAsync reads just the first entry.
        /// </summary>
        public override bool CanOutputMultiple => false;

        public override bool HasMenu => true;

        public override OutputThreadingMode ThreadingMode => OutputThreadingMode.MultiThreaded;

        public override IEnumerable<FileFormat> SupportedFileFormats => new List<FileFormat>()
        {
            FileFormat.Zip,
            FileFormat.Webcreator,
            FileFormat.AVI,

            FileFormat.MP4,
            FileFormat.MP3,

            FileFormat.Flv,
            FileFormat.M4V,

            FileFormat.M4A,
            FileFormat.Wav,

            FileFormat.GIF,
            FileFormat.AnimatedPng,
            FileFormat.PNG,
            FileFormat.JPG,
            FileFormat.TIF,
            FileFormat.BMP,

            FileFormat.SMI,
            FileFormat.WebVTT,

            FileFormat.Scorm12,
            FileFormat.Scorm2004
        };

        public void Dispose()
        {
            _authManager?.Dispose();
        }

        /// <summary>
        /// Options sign in first and then show the settings dialog without the name field; the name
        /// passed in is discarded, and only the folder and prompt choice are stored, by the
        /// dialog's OK.
        /// </summary>
        public override async void ShowOptions()
        {
            if (!await _authManager.SignIn())
                return;
            string fileName = string.Empty;
            ShowUploadSettingsDialog(false, ref fileName);
        }

        public override List<IOutputMenuItem> GetMenu()
        {
            return new List<IOutputMenuItem>
            {
                new ButtonOutputMenuItem(Properties.Resources.UploadingWindowTitle, null, MenuItemOutputTiming.AfterEvenIfCancelled),
                new SeparatorOutputMenuItem(),
                new ButtonOutputMenuItem(Properties.Resources.MenuAccount,ShowAccountForm, MenuItemOutputTiming.BeforeOutput),
                new ButtonOutputMenuItem(Properties.Resources.MenuOptions, ShowOptions, MenuItemOutputTiming.BeforeOutput)
            };
        }

        /// <summary>
        /// The loop reopens the dialog while it returns true, which signing out does, so the user
        /// is asked to sign in again; failed sign-in or closing the dialog any other way ends it.
        /// </summary>
        private async void ShowAccountForm()
        {
            bool dlgResult = true;
            while (dlgResult)
            {
                if (! await _authManager.SignIn())
                    return;
                var dlg = new Windows.AccountDialog(_authManager);
                new WindowInteropHelper(dlg).Owner = PluginContext.GetParentWindowHwnd();

                dlgResult = dlg.ShowDialog() ?? false;
            }
        }

        protected override async Task<IEnumerable<OutputResultInfo>> OutputAsync(
            IEnumerable<FileMetadata> files,
            IOutputListener listener,
            CancellationToken cancelToken)
        {
            // Files over 10,737,418,240 bytes fail before any sign-in or network call.
            var file = files.First();
            if (file.FileSize > _maxFileSize)
                return FailedResult(Properties.Resources.ErrorFileToLarge);
            
            try
            {
                if (!await _authManager.SignIn())
                    return CancelledResult;

                string uploadFileName = UtilityMethods.GetUploadFileName(file.FilePath);

                if (PreferencesManager.Prefs.PromptForSettings)
                    if (!ShowUploadSettingsDialog(true, ref uploadFileName))
                        return CancelledResult;

                UploadVerifier uploadVerifier = new UploadVerifier(_authManager);

                // Since we don't let the user choose the type of output, take the first valid extension
                string ext = file.Format.GetExtensions().FirstOrDefault();
                // An empty name, such as one cleared in the dialog, is replaced by a default
                // before each existence check.
                if (string.IsNullOrEmpty(uploadFileName))
                    uploadFileName = TechSmith.WPF.Properties.Resources.DefaultEmptyFileName;
                // The check uses the name with its extension while the dialog edits it without;
                // each failed check reopens the dialog, and cancelling there ends the output as
                // cancelled.
                while ( ! await uploadVerifier.EnsureUploadFileNameDoesNotExistAsync(uploadFileName + ext) )
                {
                    if (!ShowUploadSettingsDialog(true, ref uploadFileName))
                        return CancelledResult;
                    if (string.IsNullOrEmpty(uploadFileName))
                        uploadFileName = TechSmith.WPF.Properties.Resources.DefaultEmptyFileName;
                }

                if (!await uploadVerifier.EnsureUploadFolderExistsAsync())
                    return CancelledResult;
                // The extension is appended only now, so every dialog shown above sees the bare
                // name.
                uploadFileName += ext;

                Uploader uploader = new Uploader(_authManager);
                return new List<OutputResultInfo>()
                {
                    await uploader.Upload(file.FilePath, uploadFileName, PreferencesManager.Prefs.UploadFolderId, listener, cancelToken)
                };
            }
            catch (Exception ex)
            {
                // Any exception from sign-in to upload becomes a failed result carrying its
                // message instead of propagating to the host.
                return FailedResult(ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when the user confirmed; only then is the caller's name replaced by
        /// the edited one.
        /// </summary>
        private bool ShowUploadSettingsDialog(bool promptForFileName, ref string fileName)
        {
            var vm = new OneDriveUploadSettingsVm(promptForFileName, fileName, new OneDriveFileProvider(_authManager, true));
            var result = vm.ShowDialog();
            if (result) fileName = vm.FileName;
            return result;
        }

        private readonly AuthenticationManager _authManager;
        private const long _maxFileSize = 10737418240;
    }
}
