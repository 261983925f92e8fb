/*
 * Drives the startup landing screen. OnAppearing applies the saved theme and seeds registry
 * values, then starts a background task that uploads error and crash logs, checks for content
 * updates, runs the backup and posts news notifications. It then fetches the minimum app version,
 * logs startup analytics and takes one of three paths: a modal forced-update page if the running
 * version is below that minimum, an auto-reconnect wrapped in a hidden loading operation if the
 * auto-connect settings are complete, or the home page. MobileWorkspace_LoadCompleted detaches
 * itself from the workspace load event, sets the menu titles for the saved connection type and
 * shows home. The forced-update, home and cancel paths detach it first, so it cannot fire after
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions.Contracts;
using System.Reactive.Linq;
using System.Collections.Concurrent;
using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;
using ObvaVex.Utils;
using System.Net.Http;
using System.Net;
using System.IO.Compression;
using System.IO;
using Newtonsoft.Json.Linq;
using Plugin.BluetoothLE;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class LandingViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// Label on the landing screen: it starts as the loading string and is replaced by the
        /// connecting string when auto-connect begins.
        /// </summary>
        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        /// <summary>
        /// Set to true only during auto-connect, and only when the registry marks the user as a
        /// developer.
        /// </summary>
        public bool IsCancelVisible
        {
            get => isCancelVisible;
            set => SetProperty(ref isCancelVisible, value);
        }

        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public ICommand Cancel => cancelCommand ?? (cancelCommand = new DelegateCommand(CancelCommand));

        /// <summary>
        /// Static, so it is shared by all instances; OnAppearing clears it at its start and nothing
        /// here sets it back to true.
        /// </summary>
        public static bool ShowLanding = true;

        /// <summary>
        /// Used by OnAppearing to restore the stored unit zone.
        /// </summary>
        private readonly ConversionService ConversionService = IoC.Instance.Resolve<ConversionService>();

        private string text = ApplicaStrings.Loading;
        private bool isCancelVisible;
        private DelegateCommand cancelCommand;

        // Evento innescato al termine del caricamento
        public void MobileWorkspace_LoadCompleted(object sender, EventArgs e)
        {
            // Detaching first means each subscription runs this handler only once, even if the
            // event is raised again.
            MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
            // A missing key gives NONE, which matches no case, so only the home page is shown.
            RegistryService.TryGetValue("AutoConnectType", out ConnectionType connType, ConnectionType.NONE);

            switch (connType)
            {
                case ConnectionType.SERIAL:
                    //Menu
                    MobileWorkspace.Current.MenuTitle = () => string.Empty;

                    // SubTitle
                    MobileWorkspace.Current.MenuSubTitle = () => MobileWorkspace.Current.ActiveProfile.LocalizedName;
                    break;
                case ConnectionType.REMOTE_PLANT_CLOUD:
                case ConnectionType.REMOTE_PLANT_LOCAL:
                    // The lambda is evaluated each time the subtitle is read, and gives null when
                    // there is no remote device.
                    MobileWorkspace.Current.MenuSubTitle = () => RemotePlantsViewModel.RemoteDevice?.Name;
                    break;
                case ConnectionType.DEVICE_CLOUD:
                case ConnectionType.DEVICE_LOCAL:
                    //Menu
                    MobileWorkspace.Current.MenuSubTitle = () => MobileWorkspace.Current.ActiveProfile.LocalizedName;

                    // Fire-and-forget: only device connections upload system errors here.
                    Task.Run(() => ApplicationUtils.UploadDeviceSystemErrors(IoC.Instance.Resolve<IFirebasePerformanceService>()));

                    break;
            }

            // The factory may return null, in which case nothing appears.
            Task.Run(() => MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear());
        }

        public async Task OnAppearing(Action OnAutoconnect)
        {
            ShowLanding = false;

            // sets and initializes the theme
            RegistryService.TryGetValue("DarkTheme", out ThemeEnum savedTheme, ThemeEnum.Dark);
            // The theme is applied at once and applied again at the end of the reconnect and home
            // paths.
            PlatformService.SetNativeDarkTheme(savedTheme);

            var currentTheme = savedTheme.ToString();

            // currentTheme starts as the saved theme and is replaced by the application's
            // requested theme when this action runs on the UI thread; the value is later sent to
            // analytics.
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => {
                currentTheme = Application.Current.RequestedTheme.ToString();
            });

            // inserimento appname
            RegistryService.TryGetValue("ApplicationName", out string savedAppName, string.Empty);
            // Writes the constant name only when no usable name is stored; an existing name is
            // kept.
            if (string.IsNullOrWhiteSpace(savedAppName))
                RegistryService.TrySetValue("ApplicationName", ApplicationConstants.AppName);

            // Firebase wrapper
            var firebasePerformance = IoC.Instance.Resolve<IFirebasePerformanceService>();

            // Permessi necessari
            await DispatcherService.ExecuteOnUiThread(async () => await PlatformService.RequestNotificationPermissions());

            // The task is discarded, so OnAppearing neither waits for it nor sees its exceptions;
            // inside it, uploads, update check, backup and news run one after another.
            _ = Task.Run(async () =>
            {
                await ApplicationUtils.UploadDeviceSystemErrors(firebasePerformance);
                await ApplicationUtils.UploadCrashLogs(firebasePerformance);

                // The notification carries a landing key that opens the packets manager page.
                if (await ApplicationUtils.CheckForCloudUpdates(IoC.Instance.Resolve<LanguageService>()))
                    IoC.Instance.Resolve<INotificationService>()?.Notify(ApplicaStrings.UpdateAvailable, string.Empty, Constants.ContentUpdateAvailableNotificationID, 2001, "Content update available", string.Empty, new Dictionary<string, string>() { { "NotificationLandingPageKey", "PacketsManagerViewModel" } });

                BackupViewModel.FailsaveBackupAndRestoreData();
                
                if (ApplicationConstants.ShowNews)
                {
                    await NewsViewModel.DownloadAndCacheNewsFeed(RegistryService, firebasePerformance);

                    // notifiche del news feed:
                    var newsFeed = NewsViewModel.ParseCachedNewsFeed(RegistryService);
                    var broadcastNewsFeed = NewsViewModel.ParseCachedNewsFeedBroadcast(RegistryService);
                    
                    // Defaults to 0 when nothing has been notified yet, so on a first run every
                    // item inside the seven-day window qualifies.
                    RegistryService.TryGetValue(@"NewsFeedLastNotificationDate", out ulong lastFeedNotificationDate, (ulong)0);

                    RegistryService.TryGetValue(RegistryKeys.GetProductKey(@"NewsFeed", @"NotificationKeyApps"), out bool appsValue, true);
                    RegistryService.TryGetValue(RegistryKeys.GetProductKey(@"NewsFeed", @"NotificationKeyMaintenance"), out bool maintenanceValue, true);
                    // Apps and maintenance notifications default to on; marketing defaults to off
                    // and is read only when marketing is shown.
                    bool marketingValue = false;
                    if (ApplicationConstants.ShowMarketing)
                        RegistryService.TryGetValue(RegistryKeys.GetProductKey(@"NewsFeed", @"NotificationKeyMarketing"), out marketingValue, false);

                    // Merges the cached and broadcast feeds (a null feed counts as empty, Union
                    // drops duplicates), keeps items newer than the last notified date and at most
                    // seven days old, and applies each known category's toggle while unknown
                    // categories always pass. Items are notified oldest first. Example: last date
                    // 100, recent items at 150, 90 and 120 give notifications for 120 then 150.
                    foreach (var item in (newsFeed?.Items ?? new NewsItem[0]).Union(broadcastNewsFeed?.Items ?? new NewsItem[0])
                        .Where(item => item.PubDate > lastFeedNotificationDate && item.PubDate >= (ulong)DateAndTime.ToSeconds(DateTime.UtcNow.AddDays(-7)) && (
                        (item.Category == "Apps" && appsValue) ||
                        (item.Category == "Maintenance" && maintenanceValue) ||
                        (item.Category == "Products" && marketingValue) ||
                        (item.Category != "Apps" && item.Category != "Maintenance" && item.Category != "Products")))
                        .OrderBy(i => i.PubDate).ToList())
                    {
                        var NotificationParams = new System.Collections.Generic.Dictionary<string, string>();
                        NotificationParams.Add("NotificationLandingPageKey", "NewsViewModel");
                        NotificationParams.Add("NotificationIDKey", item.Guid);
                        IoC.Instance.Resolve<INotificationService>()?.Notify(item.Title, item.Preview ?? string.Empty, Constants.NewsFeedNotificationID, Constants.NewsFeedNotificationID, Constants.NewsFeedNotificationName, string.Empty, NotificationParams);

                        // Saved after each notification, so the stored date tracks the newest item
                        // sent so far (150 in the example).
                        if (item.PubDate > lastFeedNotificationDate)
                            RegistryService.TrySetValue(@"NewsFeedLastNotificationDate", item.PubDate);
                    }
                }
            });
            
            var version = PlatformService.AssemblyVersion;

            // The stored unit id is applied only if it matches an available zone; otherwise the
            // current zone stays.
            if (RegistryService.TryGetValue("ContentUoM", out string storedUoM, null))
            {
                var currentZone = ConversionService.AvailableZones.IndexOf(z => z.Id == storedUoM);
                if (currentZone >= 0)
                    ConversionService.ConversionZone = ConversionService.AvailableZones[currentZone];
            }

            // On Android, an empty .nomedia file tells the media scanner to skip the directory;
            // File.Create's stream is disposed at once so the file is not left open.
            var nomediaPath = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, ".nomedia");

            // Make empty nomedia file
            if (!File.Exists(nomediaPath))
                File.Create(nomediaPath).Dispose();

            // Get minimum app version
            try
            {
                // Fetches a text file named after the app and platform. Only an OK response
                // overwrites MinAppVersion; any other status or exception keeps the previously
                // stored value.
                using (var response = await ContentManagerApi.ExtraDownload(
                    $"feed/{ApplicationConstants.AppName}-{Xamarin.Essentials.DeviceInfo.Platform}.txt",
                    ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT(),
                    5000,
                    firebasePerformance))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var latestAppVerison = await response.Content.ReadAsStringAsync();
                        RegistryService.TrySetValue("MinAppVersion", latestAppVerison);
                    }
                }
            }
            catch (Exception) { }

            // Records the local time of this version check.
            RegistryService.TrySetValue("CheckAppVersion", DateTime.Now);
            RegistryService.TryGetValue("AutoConnectStatus", out bool autoconnect, false);
            RegistryService.TryGetValue("AutoConnectType", out ConnectionType autoconnectConnection, ConnectionType.NONE);
            RegistryService.TryGetValue("AutoConnectDevice", out string savedAddress, null);
            var firebaseAnalyticsService = IoC.Instance.Resolve<IFirebaseAnalyticsService>();

            // Sets user analytics ID to MobileWorkspace.DEV_GUID
            firebaseAnalyticsService?.SetUserId(MobileWorkspace.DEV_GUID);

            // Logs the AutoConnect state
            firebaseAnalyticsService?.PutString("pribero_Startup_autoconnect", $"{autoconnect}");
            firebaseAnalyticsService?.PutString("pribero_Startup_autoupdate_packet", $"{ApplicationUtils.CheckAutoUpdatePackageStatus()}");

            // Logs whether starred parameters exist
            firebaseAnalyticsService?.PutString("pribero_Startup_starred_params", $"{StarParameterService.StarredParameters.Count() > 0}");

            // Logs the UI Theme State
            firebaseAnalyticsService?.PutString("pribero_Startup_theme", currentTheme ?? "");

            firebaseAnalyticsService?.LogEvent("Action_Startup");

            RegistryService.TryGetValue("MinAppVersion", out string minVersion, "0.0.0.0");
            if (ApplicationUtils.CompareVersion(version, minVersion) < 0)
            {
                // Detached so that load completion cannot navigate home over the forced-update
                // page.
                MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
                var ForceAppUpdateViewModel = IoC.Instance.Resolve<ForceAppUpdateViewModel>();
                ForceAppUpdateViewModel.IsModal = true;
                ForceAppUpdateViewModel.Appear();
            }
            // Device cloud storico ha savedadress vuoto
            else if (autoconnect && autoconnectConnection != ConnectionType.NONE
                && (!string.IsNullOrWhiteSpace(savedAddress) || autoconnectConnection == ConnectionType.SERIAL))
            {
                // The caller's callback runs before the connection attempt starts.
                OnAutoconnect?.Invoke();

                Text = ApplicaStrings.Connecting_;

                // Cancel visibile solo agli sviluppatori
                RegistryService.TryGetValue("LoggedAsDeveloper", out bool loggedAsDev, false);
                if (loggedAsDev) IsCancelVisible = true;

                // Hidden operation, so the landing text and cancel button stand in for the usual
                // loading display.
                var operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Connecting, 0) { Hidden = true };

                await LoadingService.ExecuteOperationAsync(operation, async () =>
                {
                    // Subscribes inside the operation so that its completion hands the handler on
                    // to the operations still running.
                    operation.PropertyChanged += Operation_PropertyChanged;
                    // Unlike the other branches, this path leaves the LoadCompleted handler
                    // attached.
                    await new ConnectionViewModel().Reconnect(operation);
                });

                // Applied again once the reconnect operation has finished.
                PlatformService.SetNativeDarkTheme(savedTheme);
            }
            else
            {
                MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                PlatformService.SetNativeDarkTheme(savedTheme);
            }
        }
        
        /// <summary>
        /// async void: the badge refresh runs after the base release, and the caller cannot await
        /// it or catch its errors.
        /// </summary>
        public override async void Release()
        {
            // nascondo  badge, se presente
            base.Release();
            await PacketsManagerViewModel.RefreshBadgeVisibility(this, null);
        }

        void Operation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only on a completion change of a finished operation, then moves the
            // subscription onto every operation the loading service currently holds.
            if (e.PropertyName == "IsCompleted" && (sender as LoadingOperation).IsCompleted)
            {
                (sender as LoadingOperation).PropertyChanged -= Operation_PropertyChanged;

                // ToList takes a snapshot of the operations. Removing before adding leaves one
                // subscription per operation, provided none had more than one.
                foreach (var operation in (IoC.Instance.Resolve<ILoadingService>() as MobileLoadingService).Operations.ToList())
                {
                    operation.PropertyChanged -= Operation_PropertyChanged; // rimuovo eventuali sottoscrizioni già presenti
                    operation.PropertyChanged += Operation_PropertyChanged; // ne aggiungo un altro
                }
            }
        }

        /// <summary>
        /// Marks every loading operation as canceled, detaches the load handler so it cannot
        /// navigate again, and shows home directly.
        /// </summary>
        private void CancelCommand()
        {
            (IoC.Instance.Resolve<ILoadingService>() as MobileLoadingService).Operations.ForEach(op => op.IsCanceled = true);

            MobileWorkspace.Current.LoadCompleted -= MobileWorkspace_LoadCompleted;
            MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
        }
    }
}
