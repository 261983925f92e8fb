/*
 * Boots the Android side of the app. It prepares storage paths and a device log-info file,
 * initializes Xamarin.Forms and its plugins, and fills the IoC container before loading the
 * application object that a subclass supplies. After loading, it hooks NFC state and network
 * receivers and enqueues three periodic WorkManager jobs. A subclass must override
 * SetCustomApplicationConstants (run from the constructor) and GetCustomApplicationInstance, since
 * the base versions throw. While running, the activity mirrors its foreground state into a shared
 * preference, opens pages from notification intents, and resolves the back button by walking the
 * popup, flyout, modal and navigation stacks, closing the app on a quick double press.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.Nfc;
using Android.OS;
using AndroidX.Preference;
using Android.Views;
using Android.Widget;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Droid.NFC;
using ObvaVex.Commissioning.Mobile.Droid.Receivers;
using ObvaVex.Commissioning.Mobile.Droid.Services;
using ObvaVex.Commissioning.Mobile.Droid.Workers;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Communication;
using ObvaVex.Components.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Activities;
using ObvaVex.Mobile.NFC.Contracts;
using ObvaVex.Mobile.Services;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Services;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ObvaVex.Commissioning.Mobile.Droid
{
    /// <summary>
    /// Implements INFCStateReceiverListner so the NFCStateReceiver registered in OnCreate can call
    /// NFCAvailable and NFCUnavailable when the adapter state changes.
    /// </summary>
    public class BaseMainActivity : IntentsLauncherFormsAppCompatActivity, INFCStateReceiverListner
    {
        #region Constructors

        /// <summary>
        /// The virtual call here runs the subclass override before the subclass's own constructor
        /// body and before any lifecycle callback, so the override must not rely on Android context
        /// or on state set later.
        /// </summary>
        public BaseMainActivity()
        {
            SetCustomApplicationConstants();
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// Intent extra holding the name of the view model to open; OnNewIntent compares it with
        /// nameof(PacketsManagerViewModel) and nameof(NewsViewModel), and any other value opens
        /// nothing.
        /// </summary>
        public const string ROOT_PAGE_KEY = "com.pribero.rootpage";
        /// <summary>
        /// Only intents with this action are inspected by OnNewIntent; every other intent goes
        /// straight to the base class.
        /// </summary>
        public const string ACTION_SHOW_PAGE = "ShowPageAction";
        /// <summary>
        /// Default shared preference key: true from OnResume until OnPause, false after OnPause and
        /// at the start of OnDestroy.
        /// </summary>
        public const string ACTIVITY_ACTIVE = "BaseMainActivity_isActive";
        /// <summary>
        /// Resolved from IoC in OnCreate; the NFC state callbacks act on it only when the
        /// registered type is DroidNFCManager.
        /// </summary>
        private ObvaVex.Commissioning.Mobile.NFC.BaseNFCManager nfcManager;
        /// <summary>
        /// Milliseconds within which a second back press on the same page closes the app.
        /// </summary>
        private const int TIME_DELAY = 2000;
        /// <summary>
        /// Set once closing starts, so later presses neither start a second close nor show the
        /// toast; KillApp clears it.
        /// </summary>
        private bool exiting = false;
        /// <summary>
        /// Hash of the page that was on top at the previous back press; starts at 0, so a first
        /// press never matches a real page hash of -1 or a page's hash by default.
        /// </summary>
        private int pageHashPreviouslyBackPressed;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first press can never fall inside the double-press
        /// window.
        /// </summary>
        private DateTime lastTimeBackPressed = new DateTime();

        #endregion Fields

        #region Protected methods

        protected override void OnCreate(Bundle bundle)
        {
            // Registered before anything else so the rest of startup already runs under the app's
            // unhandled exception handling.
            UI.App.RegisterBaseUnhandledExceptionManager();

            base.OnCreate(bundle);

            // Navigation history is cleared on every launch, so the history file only covers the
            // current process.
            DeleteNavigationHistory();
            // Runs early because it sets MobileWorkspace.DEV_GUID, which later services can read.
            CreateLogInfoFile();

            WorkspacePathsProvider.AppName = ApplicationConstants.AppName;
            CommissioningConstants.ApplicationDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // App data lives under the app-specific external files directory; communication logs
            // go into its CommunicationLogs subfolder.
            CommissioningConstants.ApplicationDataDir = PathUtils.Combine(
                GetExternalFilesDir(null)
                .AbsolutePath
                );
            Constants.PathLogSerial = PathUtils.Combine(CommissioningConstants.ApplicationDataDir, "CommunicationLogs");

            // AdjustResize shrinks the window when the soft keyboard opens instead of panning the
            // content.
            Window.SetSoftInputMode(SoftInput.AdjustResize);
            Window.DecorView.SystemUiVisibility = 0;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.TabLayout;

            // The platform libraries are initialized here, ahead of LoadApplication, because pages
            // created by the app may use them at once.
            Xamarin.Forms.Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // BLE adapter options are applied only for builds that enable BLE support; the
            // callback thread follows the plugin's own suggestion.
            if (ApplicationConstants.BleSupport)
            {
                Plugin.BluetoothLE.CrossBleAdapter.AndroidConfiguration.RefreshServices = true;
                Plugin.BluetoothLE.CrossBleAdapter.AndroidConfiguration.UseInternalSyncQueue = true;
                Plugin.BluetoothLE.CrossBleAdapter.AndroidConfiguration.ShouldInvokeOnMainThread = Plugin.BluetoothLE.CrossBleAdapter.AndroidConfiguration.IsMainThreadSuggested;
            }

            // Tablets may rotate freely; other idioms keep the activity's declared orientation.
            if (Device.Idiom == TargetIdiom.Tablet)
                RequestedOrientation = ScreenOrientation.User;


            // Must precede every IoC resolve below (network receiver, NFC manager,
            // LoadApplication); InitIoC resets the container first.
            InitIoC();
            PathUtils.UnixPath = true;

            // Network callback registration runs off the UI thread; the cast to
            // DroidPlatformService holds only while InitIoC maps IPlatformService to that type. An
            // empty NetworkRequest uses the system default capabilities.
            Task.Run(() =>
            {
                NetworkStateReceiver droidNetworkReceiver = new NetworkStateReceiver(this);
                droidNetworkReceiver.AddListener((DroidPlatformService)IoC.Instance.Resolve<IPlatformService>());
                ((ConnectivityManager)GetSystemService(Context.ConnectivityService)).RegisterNetworkCallback(new NetworkRequest.Builder().Build(), droidNetworkReceiver);
            });

            // Popups must be initialized before the app loads pages that may open them.
            Rg.Plugins.Popup.Popup.Init(this);
            // important - will affect global resources
            SetExternalBundleExtras();

            // The subclass supplies the App instance; without an override the base method throws
            // and startup stops here.
            LoadApplication(GetCustomApplicationInstance());

            // On every layout pass the logo is re-centered in the toolbar; for example, with a
            // toolbar 1080 px wide and a logo 200 px wide, X = 540 - 100 = 440 (integer division).
            var mainContent = FindViewById(Android.Resource.Id.Content)?.RootView;
            if(mainContent != null)
            {
                mainContent.LayoutChange += (object s, Android.Views.View.LayoutChangeEventArgs e) =>
                {
                    Android.Views.View toolbar = FindViewById(Resource.Id.toolbar);
                    Android.Views.View logo = FindViewById(Resource.Id.logo);
                    if (toolbar != null && logo != null)
                    {
                        var newLogoX = toolbar.Width / 2 - logo.Width / 2;
                        logo.SetX(newLogoX);
                    }
                };
            }

            // The NFC manager gets its tag source before the receiver can report state changes, so
            // the callbacks always act on a configured manager.
            nfcManager = IoC.Instance.Resolve<BaseNFCManager>();
            nfcManager.SetNfcSource(IoC.Instance.Resolve<NFC.SToneNFC>());
            NFCStateReceiver br = new NFCStateReceiver();
            br.AddListener(this);
            RegisterReceiver(br, new IntentFilter(NfcAdapter.ActionAdapterStateChanged));

            // Periodic update latest error
            global::AndroidX.Work.WorkManager workManager = global::AndroidX.Work.WorkManager.GetInstance(this);
            // A single constraint is shared by all three jobs: none of them runs while the battery
            // is low.
            var constraints = new global::AndroidX.Work.Constraints.Builder()
                  .SetRequiresBatteryNotLow(true)
                  .Build();
            // Hourly period with a 300000 ms (5 minute) flex, so WorkManager may run the job
            // anywhere in the last five minutes of each hour.
            var upWorkRequest = new global::AndroidX.Work.PeriodicWorkRequest.Builder(typeof(UploadDeviceSystemErrorsWorker), TimeSpan.FromHours(1), TimeSpan.FromMilliseconds(300000))
                .SetConstraints(constraints)
                .AddTag("UploadDeviceSystemErrorsWorker")
                .Build();
            // Unique name with the Keep policy: if a job with this name is already scheduled from
            // an earlier launch, that schedule stays and this request is dropped, so relaunching
            // does not restart the timer.
            workManager.EnqueueUniquePeriodicWork("UploadDeviceSystemErrorsWorker", global::AndroidX.Work.ExistingPeriodicWorkPolicy.Keep, upWorkRequest);

            // Reuses the same variable and constraint; the crash log upload follows the same
            // hourly, keep-existing scheduling as the error upload.
            upWorkRequest = new global::AndroidX.Work.PeriodicWorkRequest.Builder(typeof(UploadCrashLogsWorker), TimeSpan.FromHours(1), TimeSpan.FromMilliseconds(300000))
                .SetConstraints(constraints)
                .AddTag("UploadCrashLogsWorker")
                .Build();
            workManager.EnqueueUniquePeriodicWork("UploadCrashLogsWorker", global::AndroidX.Work.ExistingPeriodicWorkPolicy.Keep, upWorkRequest);

            // Contents notifications service
            upWorkRequest = new global::AndroidX.Work.PeriodicWorkRequest.Builder(typeof(ContentManagerNotifyUpdateWorker), TimeSpan.FromMilliseconds(900000), TimeSpan.FromMilliseconds(300000))
                .SetConstraints(constraints)
                .AddTag("ContentManagerNotifyUpdateWorker")
                .Build();
            // 900000 ms is 15 minutes, the shortest period WorkManager accepts for periodic work;
            // Keep again preserves an existing schedule.
            workManager.EnqueueUniquePeriodicWork("ContentManagerNotifyUpdateWorker", global::AndroidX.Work.ExistingPeriodicWorkPolicy.Keep, upWorkRequest);

            // enable background color status bar
            Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            // The status bar gets the app's primary background color, which needs the translucent
            // flag cleared and system bar drawing enabled just above.
            Window.SetStatusBarColor(Colors.PrimaryBackgroundColor.ToAndroid());
        }

        /// <summary>
        /// Handles intents delivered to the already-running activity, such as notification or
        /// widget taps.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            if (intent?.Action == ACTION_SHOW_PAGE)
            {
                var destinationPageFromWidgetClick = intent.GetStringExtra(ROOT_PAGE_KEY);
                // The notification id is matched against NewsItem.Guid to find the item to open in
                // detail.
                var id = intent.GetStringExtra("NotificationIDKey");

                switch (destinationPageFromWidgetClick)
                {
                    case nameof(PacketsManagerViewModel):
                        var packetManagerViewModel = IoC.Instance.Resolve<PacketsManagerViewModel>();
                        packetManagerViewModel.ShowInChildPage = false;
                        packetManagerViewModel.Appear();
                        break;
                    case nameof(NewsViewModel):
                        NewsItem newsItemNotification = null;

                        // With a null or whitespace id, no lookup is done and only the news list
                        // opens.
                        if (!string.IsNullOrWhiteSpace(id))
                        {
                            var registry = IoC.Instance.Resolve<IRegistryService>();
                            var newsFeed = NewsViewModel.ParseCachedNewsFeed(registry);
                            var newsFeedBroadCastEx = NewsViewModel.ParseCachedNewsFeedBroadcast(registry);
                            // Merges the cached regular and broadcast feeds (either may be null
                            // and counts as empty), orders them by PubDate and takes the first
                            // item whose Guid equals the id.
                            newsItemNotification = ((newsFeed?.Items ?? new NewsItem[] { })?
                                .Union(newsFeedBroadCastEx?.Items ?? new NewsItem[] { }))
                                .OrderBy(i => i.PubDate)?.FirstOrDefault(i => i.Guid == id);
                        }

                        // The list is shown as a root page first, so the detail page below opens
                        // on top of it as a child.
                        var newsViewModel = IoC.Instance.Resolve<NewsViewModel>();
                        newsViewModel.ShowInChildPage = false;
                        newsViewModel.Appear();

                        if (newsItemNotification != null)
                        {
                            var item = IoC.Instance.Resolve<NewsDetailViewModel>();
                            item.Item = newsItemNotification;
                            item.ShowInChildPage = true;
                            item.Appear();
                        }
                        break;
                    default:
                        break;
                }
            }

            // The base class is called for every intent, including the ones handled above.
            base.OnNewIntent(intent);
        }        

        protected override void OnDestroy()
        {
            // Commit writes synchronously, so the flag is stored before the process is killed
            // below.
            PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutBoolean(ACTIVITY_ACTIVE, false).Commit();
            try
            {
                if (ApplicationConstants.BleSupport)
                {
                    var ble = Plugin.BluetoothLE.CrossBleAdapter.Current;
                    // Blocks on the async query for connected devices.
                    var devices = ble.GetConnectedDevices().GetAwaiter().GetResult();
                    int count = 0;
                    // Created signalled, so with no connected devices WaitOne returns at once;
                    // each device resets it, and the last finished cancellation sets it again.
                    ManualResetEvent waitHandle = new ManualResetEvent(true);
                    devices.ForEach((d) =>
                    {
                        Interlocked.Increment(ref count);
                        waitHandle.Reset();
                        TaskUtils.DoAction(() =>
                        {
                            try
                            {
                                d.CancelConnection();
                            }
                            finally
                            {
                                // Decremented in finally, so a device whose cancellation throws
                                // still counts as finished and cannot leave the wait blocked.
                                if (Interlocked.Decrement(ref count) <= 0)
                                {
                                    waitHandle.Set();
                                }
                            }
                        }, nameof(OnDestroy));
                    });
                    waitHandle.WaitOne();
                }
            }
            finally
            {
                // In finally, so the process ends even when listing or disconnecting devices
                // throws.
                Process.KillProcess(Process.MyPid());
            }

            base.OnDestroy();
        }

        protected override void OnPause()
        {
            // Marks the activity as not in the foreground whenever it is paused.
            PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutBoolean(ACTIVITY_ACTIVE, false).Commit();
            base.OnPause();
        }

        protected override void OnResume()
        {
            // Marks the activity as in the foreground from resume until the next pause.
            PreferenceManager.GetDefaultSharedPreferences(this).Edit().PutBoolean(ACTIVITY_ACTIVE, true).Commit();
            base.OnResume();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Forwarded to Xamarin.Essentials so its pending permission requests get their
            // results.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        #endregion Protected methods

        #region Public methods

        public void NFCAvailable()
        {
            // Called when the NFC adapter turns on; nothing happens unless the registered manager
            // is the Android one.
            if (nfcManager is DroidNFCManager droidNFCManager)
                droidNFCManager.Initialize(false);
        }

        public void NFCUnavailable()
        {
            // Called when the NFC adapter turns off; reader mode is disabled only on a
            // DroidNFCManager.
            if (nfcManager is DroidNFCManager droidNFCManager)
                droidNFCManager.DisableNFCReaderMode();
        }
        #endregion Public methods

        #region Private methods

        private void InitIoC()
        {
            // Clears the container first. Subclass assemblies and services are then added before
            // the shared UI registrations, and the platform services are registered last.
            IoC.Reset();
            LoadCustomAssemblies();
            RegisterCustomServices();

            UI.App.InitIoC(); // initializes view models, view models contracts and more

            IoC.Instance.Register<IDispatcherService, ObvaVex.Mobile.Services.DroidDispatcherService>();
            // NFCAvailable and NFCUnavailable act only when this mapping yields a DroidNFCManager.
            IoC.Instance.Register<BaseNFCManager, Services.DroidNFCManager>();
            IoC.Instance.Register<Mobile.Services.Contracts.IWifiService, Services.DroidWifiService>();
            IoC.Instance.Register<Mobile.Services.Contracts.IResourceStreamer, Services.DroidResourceStreamer>();
            IoC.Instance.Register<IDialogService, Services.DroidDialogService>();
            IoC.Instance.Register<NFC.SToneNFC>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.IPdfOpener, Services.DroidPdfOpener>();
            IoC.Instance.Register<Mobile.Services.LanguageService, Services.DroidLanguageService>(false); // language is cached, but if want to switch must reinit service again
            IoC.Instance.Register<Mobile.Services.Contracts.IMailSender, Services.DroidMailSender>(false);
            // OnCreate casts the resolved IPlatformService back to DroidPlatformService for the
            // network receiver, so this mapping must stay on that type.
            IoC.Instance.Register<IPlatformService, Services.DroidPlatformService>();
            IoC.Instance.Register<ObvaVex.Mobile.Services.Contracts.INotificationsUtility, ObvaVex.Mobile.Utils.NotificationsUtility>();
            IoC.Instance.Register<Commissioning.Contracts.IStoreService, Services.DroidStoreService>(false);
            IoC.Instance.Register<IGeolocationService, Mobile.Services.MobileGeolocationService>();
            IoC.Instance.Register<Mobile.Services.Contracts.IBluetoothService, Services.DroidBluetoothService>();
            IoC.Instance.Register<Mobile.Services.Contracts.IUpdateService, Services.DroidUpdateService>(singleton: true); // need cache
            IoC.Instance.Register<Mobile.Services.IContextMenuService, Services.DroidContextMenuService>();
            IoC.Instance.Register<Mobile.Services.Contracts.IIdiomService, Mobile.Services.DefaultIdiomService>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.ICloseApplication, Services.DroidCloseApplicationService>(false);
            IoC.Instance.Register<ObvaVex.Mobile.Contracts.IWebViewInfo, ObvaVex.Mobile.Services.DroidWebViewInfo>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.ITextToSpeechService, Services.DroidTextToSpeechService>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.INotificationService, Services.DroidNotificationService>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.IBaseUrl, Services.DroidBaseUrl>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.IToPdfService, Droid.Services.DroidToPdfService>();
            IoC.Instance.Register<DefaultFileUtilsService, ObvaVex.Mobile.Services.DroidFileUtilsService>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.IOrientationService, Droid.Services.DroidOrientationService>();
            IoC.Instance.Register<Commissioning.Services.Contracts.IInfoService, Services.DroidInfoService>();
            IoC.Instance.Register<Mobile.Services.Contracts.IPermissionsService, Services.DroidPermissionsService>(false);
            IoC.Instance.Register<Components.Contracts.IHttpClientHandler, Services.DroidHttpClientHandler>(false);
            IoC.Instance.Register<IAssetsOrBundleResourcesReader, Services.AssetsReader>(false);
            IoC.Instance.Register<Mobile.Services.Contracts.IWakeLockService, Services.DroidWakeLockService>(false);
        }

        private void DeleteNavigationHistory()
        {
            // Same Personal folder and NavigationLogs subfolder that the navigation history is
            // written to.
            string filePath = PathUtils.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "NavigationLogs", "nav-history.txt");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        private void CreateLogInfoFile()
        {
            // file that contains log details (device guid and version)
            string logInfosFolder = PathUtils.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "LogInfos");
            // Starts from an existing file if present, but always rewrites it in full at the end
            // of the method.
            string filePath = PathUtils.Combine(logInfosFolder, "logInfos.nfo") ?? "";

            // No effect when the folder already exists.
            Directory.CreateDirectory(logInfosFolder);

            // read Device GUID in cache (reading existing file in section) or generate new (new file in section)
            List<string> content = new List<string>();

            if (File.Exists(filePath))
            {
                // Only the first line is read, split on ':'; it must give exactly two parts,
                // otherwise the cached GUID becomes null.
                var fileString = File.ReadLines(filePath)?.FirstOrDefault()?.Split(':');
                MobileWorkspace.DEV_GUID = fileString != null && fileString.Length == 2 ? fileString[1] : null;
            }

            // A new GUID is made when none was read or it fails to parse; for example,
            // "Device_Guid:abc" splits into two parts, but "abc" is not a GUID, so a fresh one
            // replaces it.
            if (string.IsNullOrEmpty(MobileWorkspace.DEV_GUID) || !Guid.TryParse(MobileWorkspace.DEV_GUID, out _))
            {
                MobileWorkspace.DEV_GUID = Guid.NewGuid().ToString(); // add current device guid to file to retrieve'
            }

            // Version or build lookup failures are written into the file as the exception message
            // instead of stopping startup.
            string version = string.Empty, build = string.Empty;
            try
            {
                version = ApplicationConstants.AppName + "_Version:" + DroidAppVersion.GetVersion();
            }
            catch (Exception e)
            {
                version = ApplicationConstants.AppName + "_Version:" + e.Message;
            }

            try
            {
                build = $"{ApplicationConstants.AppName}_Build:{DroidAppVersion.GetBuild()}";
            }
            catch (Exception e)
            {
                build = ApplicationConstants.AppName + "_Build:" + e.Message;
            }

            // The GUID line goes first, since that is the only line read back on the next launch.
            content.AddRange(new List<string>
            {
                "Device_Guid:" + MobileWorkspace.DEV_GUID,
                version,
                build,
                "Platform:Android",
                "Device_Product:" + Build.Product,
                "Device_Model:" + Build.Model,
                "Device_Id:" + Build.Id,
                $"OS_SDK_INT:{Build.VERSION.SdkInt}",
                "OS_Version:" + Build.VERSION.Release});
            // write new file

            content.ForEach((i) =>
            {
                System.Diagnostics.Debug.WriteLine($"LOG INFO: {i} saved in {filePath}");
            });
            // Replaces the whole file with the nine lines built above.
            File.WriteAllLines(filePath, content);
        }

        #endregion Private methods

        #region Customizations methods
        /// <summary>
        /// Invoked from the constructor; every entry point subclass must override it, or
        /// construction throws.
        /// </summary>
        protected virtual void SetCustomApplicationConstants()
        {
            throw new NotImplementedException("SetCustomApplicationConstants method not implemented on custom build entry point!");
        }

        /// <summary>
        /// Hook run just before LoadApplication, so a subclass can set global resources before any
        /// page is created.
        /// </summary>
        protected virtual void SetExternalBundleExtras()
        {
        }

        protected virtual UI.App GetCustomApplicationInstance()
        {
            throw new NotImplementedException("GetCustomApplicationInstance method not implemented on custom build entry point!");
        }

        /// <summary>
        /// The base version throws, so any caller on a build without an override fails.
        /// </summary>
        public virtual void SetCustomThemes(ThemeEnum isDark)
        {
            throw new NotImplementedException("SetCustomThemes method not implemented on custom build entry point!");
        }

        /// <summary>
        /// Back presses are ignored while one of these views is the main page, the top modal or the
        /// top navigation page; for example, a LandingView main page makes OnBackPressed return at
        /// once.
        /// </summary>
        protected virtual bool IsViewNotLeavable(Type viewType)
        {
            return viewType == typeof(DisclaimerView) || viewType == typeof(LandingView) || viewType == typeof(ForceAppUpdateView) || viewType == typeof(SetupView);
        }

        protected virtual void LoadCustomAssemblies()
        {
            // Adds the assemblies holding FakeNavigableView<>, App and this activity class to the
            // container before any service is registered.
            IoC.Instance.AddCustomAssembly(Assembly.GetAssembly(typeof(FakeNavigableView<>)));
            IoC.Instance.AddCustomAssembly(Assembly.GetAssembly(typeof(App)));
            IoC.Instance.AddCustomAssembly(Assembly.GetExecutingAssembly());
        }

        protected virtual void RegisterCustomServices()
        {
            // Default navigator; a subclass can override this hook to register another one.
            IoC.Instance.Register<IMobileNavigator, MainMasterDetailPage>();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// If modal stack > 0 go to previous modal stack page
        /// Else goes to previous page on navigate stack
        /// </summary>
        public override void OnBackPressed()
        {
            // While any popup is open, this method does nothing at all.
            if (!(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack?.Count > 0))
            {
                var currentContentViewModelType = default(Type);
                var isComposedStackOfSinglePage = false;
                var hasModalStackPages = false;
                var currentDisplayedPageHash = -1;

                Type currentContentLeavableType = default;
                Page mainPage = Xamarin.Forms.Application.Current.MainPage;
                INavigation navigation = mainPage.Navigation;
                FlyoutPage flp = mainPage as FlyoutPage;

                // A non-leavable main page consumes the press before the flyout or any stack is
                // checked.
                if (IsViewNotLeavable(mainPage.GetType()))
                {
                    return;
                }

                // An open flyout menu is closed first. The time is recorded but the page hash is
                // not, so this press cannot count toward a double-press exit.
                if (flp != null && flp.IsPresented)
                {
                    flp.IsPresented = false;
                    lastTimeBackPressed = DateTime.Now;
                    return;
                }

                // With a flyout, the stacks of its detail page are examined instead of those of
                // the main page.
                if (flp != null)
                {
                    navigation = flp.Detail.Navigation;
                }

                if (navigation != null)
                {
                    if (navigation.ModalStack.Count > 0)
                    {
                        // If there is no modal, the type stays null, and IsViewNotLeavable(null)
                        // is false.
                        currentContentLeavableType = navigation.ModalStack.Last().GetType();
                    }
                    if (IsViewNotLeavable(currentContentLeavableType))
                    {
                        return;
                    }
                    if (navigation.NavigationStack.Count > 0)
                    {
                        var currentPage = navigation.NavigationStack.Last();
                        currentContentLeavableType = currentPage.GetType();
                        // The bound view model type decides below whether the top page counts as
                        // the home page.
                        currentContentViewModelType = currentPage.BindingContext.GetType();
                        currentDisplayedPageHash = currentPage.GetHashCode();

                        //in the full Screen component the back button must be handled differently
                        if (currentPage is LogManagementView fullScreenMe && fullScreenMe.OnBackButtonPressedFullScreen())
                        {
                            return;
                        }
                    }
                    if (IsViewNotLeavable(currentContentLeavableType))
                    {
                        return;
                    }
                    if (navigation.NavigationStack.Count == 1)
                    {
                        isComposedStackOfSinglePage = true;
                    }
                    if (navigation.ModalStack.Count > 0)
                    {
                        hasModalStackPages = true;
                    }
                }

                // Pops via the base class when a modal is open, or when there are several pages
                // and the top is not the home view model or the home view model appears more than
                // once. Example: stack [Home, Settings] pops Settings; stack [Home] falls through
                // to the branches below.
                if ((!isComposedStackOfSinglePage
                    && (currentContentViewModelType != MasterPageViewModel.GetHomeViewModelType()
                        || navigation?.NavigationStack?.Count(page => page.BindingContext.GetType() == currentContentViewModelType) > 1))
                    || hasModalStackPages)
                {
                    base.OnBackPressed();
                }
                else if (currentContentViewModelType != MasterPageViewModel.GetHomeViewModelType())
                {
                    // Mutually recursion until bug is fixed on every platform
                    // Check issue reference --> https://github.com/xamarin/Xamarin.Forms/issues/5311
                    TaskUtils.DoAction(() => 
                    {
                        // A single non-home page is replaced by the home view model instead of
                        // being popped.
                        MasterPageViewModel.HomeViewModelFactory()?.Appear();
                    });
                }
                else if (MobileWorkspace.Current?.DataLoaded ?? false)
                {
                    // On the home page with workspace data loaded, the logout view model opens
                    // instead of the app closing.
                    IoC.Instance.Resolve<LogoutViewModel>()?.Appear();
                }
                else if (currentDisplayedPageHash == pageHashPreviouslyBackPressed
                    && lastTimeBackPressed.AddMilliseconds(TIME_DELAY) > DateTime.Now && !exiting)
                {
                    exiting = true;
                    TaskUtils.DoAction(CloseApplication);
                }
                else if (!exiting)
                {
                    Toast.MakeText(BaseContext, Mobile.Resources.ApplicaStrings.PressAgainToExit, ToastLength.Short).Show();
                }
                // Updated after every branch that gets this far, so each press restarts the window
                // for the next one.
                lastTimeBackPressed = DateTime.Now;
                pageHashPreviouslyBackPressed = currentDisplayedPageHash;
            }
        }

        private void CloseApplication()
        {
            // Disconnects the communication channel when there is one, then hands the termination
            // to the UI thread.
            MobileWorkspace.Current?.Channel?.Disconnect();
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(KillApp);
        }

        private void KillApp()
        {
            // Cleared before the task is finished, then the process is killed so nothing stays in
            // memory.
            exiting = false;
            FinishAndRemoveTask();
            Process.KillProcess(Process.MyPid());
        }
        #endregion Overrides
    }
}
