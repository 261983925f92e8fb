/*
 * Lists the workspace packages stored on the device and lets the user refresh them, add one from a
 * QR code, and update or delete them. InitList is the core: it builds one ManifestPackageAdapter
 * per locally managed path, marks the package the loaded workspace uses, checks for updates when a
 * connection exists, stores each found revision in the registry and sets the master-page badge.
 * Refresh, QR download, Delete and Update all end by rebuilding the list through InitList or
 * InitListAsync. Each item gets its menu from GetMenuActions, and the public static
 * RefreshBadgeVisibility can be called with any view model whose parent is the master page.
 */
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class PacketsManagerViewModel : BaseMobileNavigableViewModel
    {
        private DelegateCommand refreshCommand;
        private DelegateCommand qrScanCommand;

        private ObservableCollection<ManifestPackageAdapter> packageList;
        private bool isRefreshing = false;
        private bool arePacketsAvailable = false;

        /// <summary>
        /// Both commands are created on first access and reused afterwards.
        /// </summary>
        public ICommand Refresh => refreshCommand ?? (refreshCommand = new DelegateCommand(ExecuteRefresh));
        public ICommand QrScan => qrScanCommand ?? (qrScanCommand = new DelegateCommand(ExecuteQrScan));

        public ObservableCollection<ManifestPackageAdapter> PackageList
        {
            // Never returns null: an empty collection is created on first read if none was set.
            get => packageList ?? (packageList = new ObservableCollection<ManifestPackageAdapter>());
            private set => SetProperty(ref packageList, value);
        }

        public string NoPacketsAvailable => ApplicaStrings.NoPacketsAvailable;

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public bool ArePacketsAvailable
        {
            get => arePacketsAvailable;
            set => SetProperty(ref arePacketsAvailable, value);
        }

        public PacketsManagerViewModel()
        {
            PageTitle = ApplicaStrings.PacketsManager;
        }

        /// <summary>
        /// Starts the rebuild on a pool task behind a loading indicator and returns at once;
        /// callers do not wait for the list.
        /// </summary>
        public void InitListAsync()
        {
            _ = Task.Run(async () =>
            {
                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Updating, completed: 0, total: -1);
                await LoadingService.ExecuteOperationAsync(operation, async () =>
                {
                    await InitList();
                });
            });
        }

        /// <summary>
        /// Acts only when the view model's parent is the master page and a menu item titled with
        /// the packets-manager string exists; otherwise nothing changes. A null badgeState makes it
        /// run CheckForPacketsUpdate instead of using a given value.
        /// </summary>
        public static async Task RefreshBadgeVisibility(object viewModel, bool? badgeState = null)
        {
            if (viewModel is BaseMobileNavigableViewModel masterViewModel &&
                masterViewModel.Parent is MasterPageViewModel mpvm &&
                mpvm.MasterPageItems?.FirstOrDefault(item => item.Title.Equals(ApplicaStrings.PacketsManager)) is MasterPageItem packagesManagerMenuItem)
            {
                packagesManagerMenuItem.HasBadge = badgeState ?? await CheckForPacketsUpdate();
            }
        }

        /// <summary>
        /// Returns false without querying when automatic packet updates are enabled, or when no
        /// connection is found. Every local path is queried even after one update is found, and any
        /// exception is swallowed, returning whatever was found before it.
        /// </summary>
        private static async Task<bool> CheckForPacketsUpdate()
        {
            bool isUpdateAvailable = false;
            try
            {
                var registryService = new MobileSettingsService();
                var platformService = new DefaultPlatformService();
                var connectivityProfileService = new DefaultConnectivityProfilesService();
                if (WorkspaceDesignerViewModel.IsEnabledAutoPacketUpdate(registryService, connectivityProfileService))
                {
                    return isUpdateAvailable;
                }

                if (await platformService.IsConnectedAsync(5000))
                {
                    foreach (var pathProvider in WorkspacePackageProvider.GetAllLocalManagedPaths())
                    {
                        var (available, _) = await WorkspacePackageProvider.UpdateAvailable(pathProvider,
                            MobileWorkspace.Current.GetEnvironment(),
                            MobileWorkspace.Current.GetTenant(),
                            await MobileWorkspace.Current.GetToken());

                        if (available)
                        {
                            isUpdateAvailable = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return isUpdateAvailable;
        }

        /// <summary>
        /// Because updatesAvailable is only ever set to true, a pass that finds no update leaves it
        /// null, so RefreshBadgeVisibility runs its own check rather than receiving false.
        /// </summary>
        private async Task InitList()
        {
            var results = new List<ManifestPackageAdapter>();
            bool? updatesAvailable = null;
            try
            {
                // Tested once per pass; when offline, packages are still listed but none is
                // checked for updates.
                var isConnectionAvailable = await PlatformService.IsConnectedAsync(5000);
                foreach (var pathCloudCache in WorkspacePackageProvider.GetAllLocalManagedPaths())
                {
                    // A package counts as connected only when workspace data is loaded and its
                    // manifest path equals the loaded one; a null Paths compares against an empty
                    // string.
                    var packageAdapter = new PackageAdapter
                    {
                        OemID = pathCloudCache.OemId,
                        ProjectGuid = pathCloudCache.ProductId,
                        Version = pathCloudCache.ProjectVersion,
                        MachineCode = pathCloudCache.MachineCode,
                        PathProvider = pathCloudCache,
                        IsConnected = MobileWorkspace.Current.DataLoaded && pathCloudCache.ManifestFilePath.Equals(MobileWorkspace.Current.Paths?.ManifestFilePath ?? string.Empty)
                    };

                    // Falls back to the package info file when the manifest can't be loaded; if
                    // both yield null, the identity fields stay null.
                    var product = ProductManifest.Load(pathCloudCache.ManifestFilePath) ?? ProductManifest.Load(pathCloudCache.PackageInfoFilePath);
                    var manifestPackage = new ManifestPackageAdapter
                    {
                        OemID = product?.OemID,
                        ProjectGuid = product?.ProjectID,
                        Version = product?.ProjectVersion,
                        MachineCode = product?.MachineCode,
                        GetMenuActions = new Func<ManifestPackageAdapter, Dictionary<string, Action<ManifestPackageAdapter>>>(GetMenuActions)
                    };
                    // Each item holds exactly one PackageAdapter here, so the item's IsConnected
                    // matches that adapter's.
                    manifestPackage.PackageAdapterList.Add(packageAdapter);
                    manifestPackage.IsConnected = manifestPackage.PackageAdapterList.Any(packageElement => packageElement.IsConnected);

                    foreach (var packageElement in manifestPackage.PackageAdapterList)
                    {
                        if (isConnectionAvailable)
                        {
                            var (available, revision) = await WorkspacePackageProvider.UpdateAvailable(packageElement.PathProvider,
                                MobileWorkspace.Current.GetEnvironment(),
                                MobileWorkspace.Current.GetTenant(),
                                await MobileWorkspace.Current.GetToken());

                            if (available)
                            {
                                updatesAvailable = true;
                                packageElement.UpdateAvailable = true;
                                // Records the available revision under a per-product key built
                                // from OEM id, product id and project version.
                                RegistryService.TrySetValue(RegistryKeys.GetProductKey("ContentUpdateCheck", packageElement.PathProvider.OemId, packageElement.PathProvider.ProductId, packageElement.PathProvider.ProjectVersion), revision);
                            }
                        }
                    }

                    results.Add(manifestPackage);
                }

                await RefreshBadgeVisibility(this, updatesAvailable);
            }
            catch (Exception ex)
            {
                // On failure the badge still reflects what was found so far, and items collected
                // before the exception are still published below.
                await RefreshBadgeVisibility(this, updatesAvailable);
                DialogService.ShowMessage(new DialogMessageSettings(ex.Message, ApplicaStrings.Error, DialogMessageType.Warning, DialogButton.OK));
            }

            // Replaces the whole collection rather than editing it, then raises both notifications
            // again for bindings.
            PackageList = new ObservableCollection<ManifestPackageAdapter>(results);
            ArePacketsAvailable = PackageList.Count() > 0;
            OnPropertyChanged(nameof(PackageList));
            OnPropertyChanged(nameof(ArePacketsAvailable));
        }

        private void ExecuteRefresh()
        {
            // IsRefreshing is true only while InitList runs; the command does not await this task.
            Task.Run(async () =>
            {
                IsRefreshing = true;

                await InitList();

                IsRefreshing = false;
            });
        }

        private void ExecuteQrScan()
        {
            Task.Run(async () =>
            {
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_PackQR");
                var qrScanned = await ScanUtils.ScanAsync();
                // A null scan result ends the command quietly, with no error shown.
                if (qrScanned == null)
                {
                    return;
                }

                // The QR text is split on "|"; fewer than four fields is rejected, and fields
                // beyond the fourth are ignored.
                var options = qrScanned.HasValue ? qrScanned.Value.result?.Split(new[] { "|" }, StringSplitOptions.None) : null;
                if (options == null || options.Length < 4)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InvalidQR, ApplicaStrings.Error, DialogMessageType.Warning, DialogButton.OK));
                    return;
                }

                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, Components.Resources.ComponentsStrings.Download, completed: 0, total: -1);
                await LoadingService.ExecuteOperationAsync(operation, async () =>
                {
                    var platformService = IoC.Instance.Resolve<IPlatformService>();
                    WorkspacePathsProvider pathCloudCache = new WorkspacePathsProvider
                    {
                        AppFolder = CommissioningConstants.CloudCacheDir
                    };

                    string[] segments;
                    try
                    {
                        // Each of the first four fields is Base64-decoded and read as UTF-8; one
                        // bad Base64 field makes the whole code invalid.
                        segments = options.Take(4).Select(option => Encoding.UTF8.GetString(Convert.FromBase64String(option))).ToArray();
                    }
                    catch (FormatException)
                    {
                        segments = null;
                    }

                    // Every segment becomes a folder name under the cloud cache, so one holding a
                    // path separator, ".", ".." or an invalid file-name character rejects the
                    // code.
                    if (segments == null || !segments.All(IsPlainFolderName))
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.InvalidQR, ApplicaStrings.Error, DialogMessageType.Warning, DialogButton.OK));
                        return;
                    }

                    pathCloudCache.SetProductPath(
                        segments[0],
                        segments[1],
                        segments[2],
                        segments[3]);

                    // A null result means the download succeeded; any other value is an error
                    // message shown to the user.
                    var result = await WorkspacePackageProvider.EnsureWorkspacePackage(
                        platformService,
                        pathCloudCache,
                        operation,
                        true,
                        MobileWorkspace.Current.GetDeviceIdiom(),
                        MobileWorkspace.Current.GetCategoryTargetToDownload(),
                        MobileWorkspace.Current.GetCategoriesToDownload(),
                        MobileWorkspace.Current.GetLanguagesToDownload(),
                        MobileWorkspace.Current.GetEnvironment(),
                        MobileWorkspace.Current.GetTenant(),
                        await MobileWorkspace.Current.GetToken());

                    if (result != null)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Warning, DialogButton.OK));
                    }
                    else
                    {
                        // The second decoded segment is used as the project topic before the list
                        // is rebuilt.
                        MobileWorkspace.Current.SetProjectTopic(segments[1]);
                        ExecuteRefresh();
                    }
                });
            });
        }

        /// <summary>
        /// E.g. "v1" passes, while "..", "a/b" and "a\b" fail; checking both separators covers
        /// either path style.
        /// </summary>
        private static bool IsPlainFolderName(string value)
        {
            return value != "." && value != ".."
                && value.IndexOfAny(new[] { '/', '\\' }) < 0
                && value.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Called by each item to build its menu, mapping label to action. The package in use gets
        /// an empty menu, so it can't be updated or deleted; otherwise Delete is always offered,
        /// preceded by Update or Download when an update is available, labelled Update only when a
        /// Revision is known.
        /// </summary>
        private Dictionary<string, Action<ManifestPackageAdapter>> GetMenuActions(ManifestPackageAdapter packageAdapter)
        {
            var result = new Dictionary<string, Action<ManifestPackageAdapter>>();

            if (packageAdapter.IsConnected)
            {
                return result;
            }

            if (packageAdapter.IsUpdateAvailable)
            {
                result.Add(packageAdapter.Revision != null ? ApplicaStrings.Update : Components.Resources.ComponentsStrings.Download, new Action<ManifestPackageAdapter>(Update));
            }

            result.Add(ApplicaStrings.Delete, new Action<ManifestPackageAdapter>(Delete));

            return result;
        }

        /// <summary>
        /// Runs through TaskUtils.DoAction and goes on only on a Yes answer.
        /// </summary>
        private void Delete(ManifestPackageAdapter packageAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                if (DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.DeleteConfirmation, DialogMessageType.Question, DialogButton.YesNo)) != DialogResult.Yes)
                {
                    return;
                }

                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_PackDelete");
                packageAdapter.PackageAdapterList.ForEach(provider =>
                {
                    // Deletes the version folder recursively, then any file in the product folder
                    // whose path without its extension equals that folder's path.
                    if (System.IO.Directory.Exists(provider.PathProvider.VersionFolder))
                    {
                        System.IO.Directory.Delete(provider.PathProvider.VersionFolder, recursive: true);
                    }

                    System.IO.Directory.GetFiles(provider.PathProvider.ProductPath)
                        .Where(file => System.IO.Path.ChangeExtension(file, null) == provider.PathProvider.VersionFolder)
                        .ForEach(file =>
                        {
                            System.IO.File.Delete(file);
                        });

                    // Removal from the bound list goes through the UI thread dispatcher and isn't
                    // awaited.
                    if (PackageList.Contains(packageAdapter))
                    {
                        DispatcherService.ExecuteOnUiThreadAsync(() =>
                        {
                            PackageList.Remove(packageAdapter);
                        });
                    }
                });

                // Unregisters the messaging topic "prj_" plus the project id, then rebuilds the
                // list from disk.
                IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics("prj_" + packageAdapter.ProjectGuid);

                InitListAsync();
            });
        }

        private void Update(ManifestPackageAdapter packageAdapter)
        {
            var platformService = IoC.Instance.Resolve<IPlatformService>();

            IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_PackUpdate");
            // The loading label is Update if any adapter already has a manifest path, otherwise
            // Download.
            var operation = new LoadingOperation(ApplicaStrings.PleaseWait, packageAdapter.PackageAdapterList.Any(package => package.PathProvider.ManifestFilePath != null) ? ApplicaStrings.Update : Components.Resources.ComponentsStrings.Download, completed: 0, total: -1);
            _ = LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                // Adapters are processed one after another; a failure shows its message and the
                // loop goes on, and the list is rebuilt once all have run.
                foreach (var prv in packageAdapter.PackageAdapterList)
                {
                    var result = await WorkspacePackageProvider.EnsureWorkspacePackage(
                        platformService,
                        prv.PathProvider,
                        operation,
                        true,
                        MobileWorkspace.Current.GetDeviceIdiom(),
                        MobileWorkspace.Current.GetCategoryTargetToDownload(),
                        MobileWorkspace.Current.GetCategoriesToDownload(),
                        MobileWorkspace.Current.GetLanguagesToDownload(),
                        MobileWorkspace.Current.GetEnvironment(),
                        MobileWorkspace.Current.GetTenant(),
                        await MobileWorkspace.Current.GetToken());

                    if (result != null)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(result, ApplicaStrings.Error, DialogMessageType.Warning, DialogButton.OK));
                    }
                }

                InitListAsync();
            });
        }
    }
}
