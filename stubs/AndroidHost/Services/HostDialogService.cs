// Stand-in for the dialog service on Android (DroidDialogService): the messages are the app's own popups (the shared
// MobileDialogService); the system pickers and the share sheet of Android are replaced: the file pickers return the
// file named by the host setting PickFile, the folder picker the folder named by PickFolder (none set: canceled), and
// what the app shares is copied into the Shared folder of the data directory.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Resources;
using ObvaVex.Components.Services;

namespace AndroidHost.Services
{
    /// <summary>
    /// Shows the app's dialogs and the host's pickers.
    /// </summary>
    public class HostDialogService : MobileDialogService
    {
        private readonly HostSettings settings = Host.Current?.Settings ?? new HostSettings();
        private readonly string sharedDirectory = Host.Current?.SharedDirectory;
        private readonly string documentsDirectory = Host.Current?.DocumentsDirectory;

        public HostDialogService(IDispatcherService dispatcherService, ILoadingService loadingService, IPopupService popupService)
            : base(dispatcherService, loadingService, popupService)
        {
        }

        /// <summary>The file the user picks: the PickFile setting, or null (canceled) when it names no file.</summary>
        public override string[] BrowseFile(DialogFileSettings settings)
        {
            string picked = ExecuteForeground(() => PickedFile(settings?.Title));
            return picked == null ? null : new[] { picked };
        }

        /// <summary>
        /// Opens the file the user picks (the PickFile setting); a file without the expected extension is refused with a
        /// message, as on Android.
        /// </summary>
        public override async Task<(Stream FileData, string FileName)> BrowseFile(string title, string defaultFileName, string defaultExtension)
        {
            string picked = ExecuteForeground(() => PickedFile(title));
            if (picked == null)
                return (null, null);

            string fileName = Path.GetFileName(picked);
            var searchedExtension = defaultExtension?.Replace("*", "");
            if (!string.IsNullOrWhiteSpace(defaultExtension) && !Path.GetExtension(fileName).Equals(searchedExtension))
            {
                string message = ObvaVex.IoC.Instance.Resolve<IPlatformService>()?.IsVerboseDebugEnabled == true
                    ? $"{ComponentsStrings.InvalidFileFormat}{string.Format(ApplicaStrings.InvalidFileFormatVerbose, searchedExtension)}"
                    : ComponentsStrings.InvalidFileFormat;
                await PopupService.ShowMessage(new DialogMessageSettings(message, ApplicaStrings.Warning, DialogMessageType.Error));
                return (null, null);
            }

            return (File.OpenRead(picked), fileName);
        }

        /// <summary>The folder the user picks: the PickFolder setting, or null (canceled).</summary>
        public override string BrowseFolder(string defaultFolderName = null)
        {
            string folder = null;
            ExecuteForeground(() =>
            {
                string picked = settings.PickFolder;
                HostLog.Write($"pick folder: {picked ?? "canceled"}");
                if (!string.IsNullOrEmpty(picked) && Directory.Exists(picked))
                    folder = Path.GetFullPath(picked);
            });
            return folder;
        }

        /// <summary>
        /// The path to save a file to: the default file name in the default directory, by default the app's private
        /// documents folder (the Android head's app data directory).
        /// </summary>
        public override string SaveFile(DialogFileSettings settings)
        {
            if (settings != null && string.IsNullOrEmpty(settings.DefaultDirectory))
                settings.DefaultDirectory = documentsDirectory;
            return base.SaveFile(settings ?? new DialogFileSettings { DefaultDirectory = documentsDirectory });
        }

        /// <summary>
        /// Shares the files at <paramref name="path"/>: copies them into the Shared folder of the data directory.
        /// </summary>
        /// <returns><c>true</c> if a file was shared; <c>false</c> when none exists.</returns>
        public override Task<bool> SaveFile(params string[] path)
        {
            string[] files = (path ?? new string[0]).Where(item => !string.IsNullOrEmpty(item) && File.Exists(item)).ToArray();
            if (files.Length == 0)
                return Task.FromResult(false);

            string directory = sharedDirectory;
            Directory.CreateDirectory(directory);
            foreach (string file in files)
            {
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)), true);
                HostLog.Write($"share {Path.GetFileName(file)}");
            }
            return Task.FromResult(true);
        }

        private string PickedFile(string title)
        {
            string picked = settings.PickFile;
            HostLog.Write($"pick file ({title}): {picked ?? "canceled"}");
            if (string.IsNullOrEmpty(picked) || !File.Exists(picked))
                return null;
            return Path.GetFullPath(picked);
        }
    }
}
