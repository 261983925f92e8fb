/*
 * Lists the configuration files saved under the app's personal folder and lets the user export one
 * by mail or through a share dialog. Reading ConfigurationsGroup builds the list once:
 * GetDevicePaths walks two directory levels, GetDevicesList gathers configurations from each
 * version folder through GetConfigurations, and it sets IsVisibleEmptyMessage along the way.
 * ExecuteShare asks a popup for the export choice, and SendConfiguration acts on the chosen
 * ExportType. The cached list is not rebuilt after the first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShareConfigurationViewModel : BaseMobileNavigableViewModel
    {
        private List<ShareConfigAdapter> configurationsGroup;

        private bool isVisibleEmptyMessage;

        /// <summary>
        /// GetDevicesList never returns null, so the field is filled on the first read and an empty
        /// list is cached as well.
        /// </summary>
        public List<ShareConfigAdapter> ConfigurationsGroup
            => this.configurationsGroup ?? (this.configurationsGroup = this.GetDevicesList());

        public bool IsVisibleEmptyMessage
        {
            get => this.isVisibleEmptyMessage;
            set => this.SetProperty(ref this.isVisibleEmptyMessage, value);
        }

        public ShareConfigurationViewModel() : base()
        {
            this.PageTitle = ApplicaStrings.Configurations;
        }

        /// <summary>
        /// Returns without doing anything when either argument is blank or the popup is dismissed.
        /// Of the popup result, only the export type is passed on.
        /// </summary>
        public async Task ExecuteShare(string configuartionName, string configurationPath)
        {
            if (string.IsNullOrWhiteSpace(configuartionName) || string.IsNullOrWhiteSpace(configurationPath))
            {
                return;
            }

            (string username, ExportType Exporttype, (DateTime fromDate, DateTime toDate)? dates)? result = 
                await IoC.Instance.Resolve<IPopupService>().ShowExport(new ExportRequest());

            // A null tuple means the user closed the export popup without choosing.
            if (!result.HasValue)
            {
                return;
            }

            await TaskUtils.DoAction(
                () =>
                {
                    IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_ConfigurationShare_Offline");
                    this.SendConfiguration(result.Value.Exporttype, configurationPath);
                }
                , nameof(this.ExecuteShare));
        }

        /// <summary>
        /// Reads a comma-separated address list from the registry, with string.Empty passed as the
        /// fallback value.
        /// </summary>
        public static string GetDefaultMails()
        {
            IoC.Instance.Resolve<IRegistryService>().TryGetValue("LogExportDefaultMail", out string defaultMails, string.Empty);
            return defaultMails;
        }
        
        private List<WorkspacePathsProvider> GetDevicePaths()
        {
            List<WorkspacePathsProvider> toReturn = new List<WorkspacePathsProvider>();
            // The expected layout is AppFolder/PersonalDir/<device>/<version>.
            // Directory.GetDirectories throws if the folder is missing, and nothing in this class
            // catches that, so the exception reaches the ConfigurationsGroup getter.
            string[] deviceFolders = Directory.GetDirectories(PathUtils.Combine(new[] { MobileWorkspace.Current.PersonalPaths.AppFolder, "/", CommissioningConstants.PersonalDir }));
            foreach (string deviceFolder in deviceFolders)
            {
                string[] versionFolders = Directory.GetDirectories(deviceFolder);
                foreach (string versionFolder in versionFolders)
                {
                    // Builds a path relative to PersonalDir from the two folder names, such as
                    // "Dev1/Dev1_v2".
                    string confgPath = Path.GetFileName(deviceFolder) + "/" + Path.GetFileName(versionFolder);
                    WorkspacePathsProvider workspacePathsProvider = new WorkspacePathsProvider { AppFolder = CommissioningConstants.PersonalDir };
                    workspacePathsProvider.SetVersionFolder(confgPath);
                    toReturn.Add(workspacePathsProvider);

                }
            }

            return toReturn;
        }


        private List<ShareConfigAdapter> GetDevicesList()
        {
            List<ShareConfigAdapter> configList = new List<ShareConfigAdapter>();
            List<WorkspacePathsProvider> devicePaths = this.GetDevicePaths();

            for (int i = 0; i < devicePaths.Count; i++)
            {
                WorkspacePathsProvider paths = devicePaths[i];
                string deviceName = Path.GetFileName(paths.VersionFolder);
                configList.AddRange(this.GetConfigurations(paths.ConfigurationsFolder, deviceName));
            }

            // The empty-message flag is set here as a side effect of building the list.
            this.IsVisibleEmptyMessage = !configList.Any();

            return configList;
        }

        private List<ShareConfigAdapter> GetConfigurations(string path, string deviceName)
        {
            List<ShareConfigAdapter> configurations = new List<ShareConfigAdapter>();
            IList<WorkspacePathsProvider> providerInfos = WorkspacePackageProvider.GetAllLocalManagedPaths();
            try
            {
                if (Directory.Exists(path))
                {
                    // The match is a case-insensitive substring test, so a file such as
                    // "a.stconfiguration.bak" also passes.
                    foreach (string filePath in Directory.GetFiles(path).Where(p => p.Contains(".stconfiguration", StringComparison.OrdinalIgnoreCase)))
                    {
                        try
                        {
                            // Finds the installed package whose "OemId-ProductId" equals the
                            // folder name two levels above the file, for example "12-34".
                            WorkspacePathsProvider paths = providerInfos.FirstOrDefault(info => (info.OemId + "-" + info.ProductId).Equals(Path.GetFileName(DirectoryUtils.GetParentFullPathExtended(filePath, 2))));

                            // Tries the manifest file first and falls back to the package info
                            // file.
                            ProductManifest manifest = ProductManifest.Load(paths?.ManifestFilePath) ??
                                                       ProductManifest.Load(paths?.PackageInfoFilePath);

                            // When the manifest is null, this yields " ". IsNullOrWhiteSpace
                            // treats that as blank, so Version then holds only the version number.
                            string moduleName = manifest?.PackageMeaningufulName + " ";
                            // Takes the text after the last '_' in the parent folder name and
                            // strips a leading 'v'. For example, "Dev1_v2.3" gives "2.3", so
                            // Version becomes "Module 2.3".
                            string[] version = Path.GetFileName(DirectoryUtils.GetParentFullPathExtended(filePath, 1)).Split('_');
                            string conFigVersion = version[version.Length - 1].TrimStart('v');

                            Configuration configuration = MobileWorkspace.Current.LoadConfiguration(filePath);
                            configurations.Add(new ShareConfigAdapter()
                            {
                                DeviceName = deviceName,
                                Name = configuration.Name,
                                Path = filePath,
                                Version = (string.IsNullOrWhiteSpace(moduleName) ? string.Empty : moduleName) + conFigVersion
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failure on one file is logged and skipped, and the remaining files
                            // are still processed.
                            System.Diagnostics.Debug.WriteLine($"{nameof(this.GetConfigurations)}: {filePath}: {ex}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches a failure to list the folder and returns whatever has been collected so
                // far.
                System.Diagnostics.Debug.WriteLine($"{nameof(this.GetConfigurations)}: {path}: {ex}");
            }
            return configurations;
        }

        private void SendConfiguration(ExportType type, string filePath)
        {
            // Both export paths take an array, so the single file is wrapped in one.
            string[] fileToSend = new string[] { filePath };
            string defaultMails = GetDefaultMails();
            switch (type)
            {
                case ExportType.SendEmail:
                    // The subject combines the app name, the assembly version and the file name
                    // without its extension.
                    string message = $"{ApplicationConstants.AppName} {IoC.Instance.Resolve<IPlatformService>().AssemblyVersion} - {Path.GetFileNameWithoutExtension(filePath)}";
                    // Addresses are split on ',' without trimming. An empty setting becomes an
                    // array holding one empty string.
                    MobileWorkspace.Current.SendAttachmentsViaMail(
                        message,
                        fileToSend,
                        to: defaultMails?.Split(','));
                    break;

                // The registered IDialogService must be a MobileDialogService, because SaveFile is
                // called on the result of the 'as' cast.
                case ExportType.ShareWith:
                    (IoC.Instance.Resolve<IDialogService>() as MobileDialogService).SaveFile(fileToSend);
                    break;

                // Any other export type sends nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// One row per configuration file. Path holds the full file path, and Version holds the
        /// module name plus the folder version.
        /// </summary>
        public class ShareConfigAdapter
        {
            public string DeviceName { get; set; }

            public string Name { get; set; }

            public string Path { get; set; }

            public string Version { get; set; }
        }
    }
}
