// Stand-in for the Android host (005's BaseMainActivity.OnCreate with 001's MainActivity, and the Xamarin.Forms
// Android platform): it does for the portable app what the Android head does when the app starts, on this machine
// and headless. Everything it and the app write goes under the data directory it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AndroidHost.Forms;
using AndroidHost.Services;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.NFC;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.WebServices;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.NFC;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Services;
using ObvaVex.Utils;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using IoC = ObvaVex.IoC;

namespace AndroidHost
{
    /// <summary>
    /// Starts the app as the Android head does and tells which page it shows. One host runs at a time in a process
    /// (the app's container and Xamarin.Forms' application are the process's); starting another closes this one.
    /// </summary>
    public class Host : IDisposable
    {
        private static readonly object syncRoot = new object();
        private static bool unhandledExceptionManagerRegistered;

        private readonly Dictionary<string, string> savedEnvironment = new Dictionary<string, string>();
        private readonly List<Page> appearedPages = new List<Page>();
        private readonly HashSet<Page> watchedPages = new HashSet<Page>();
        private HostJobs jobs;
        private bool pagesShown;

        /// <summary>The running host, which the platform services serve.</summary>
        public static Host Current { get; private set; }

        /// <summary>The settings the host was started with.</summary>
        public HostSettings Settings { get; private set; }

        /// <summary>The data directory: everything the host and the app write is under it.</summary>
        public string DataDirectory { get; private set; }

        /// <summary>The app's data folder (the external files directory on Android): settings, targets, databases...</summary>
        public string AppDataDirectory => Path.Combine(DataDirectory, "ExternalFiles");

        /// <summary>The app's home folder (the app's files directory on Android).</summary>
        public string FilesDirectory => Path.Combine(DataDirectory, "Files");

        /// <summary>The app's documents folder (Personal and MyDocuments): log infos, crash logs.</summary>
        public string DocumentsDirectory => Path.Combine(FilesDirectory, "Documents");

        /// <summary>The app's cache folder (the temporary folder).</summary>
        public string CacheDirectory => Path.Combine(DataDirectory, "Cache");

        /// <summary>Where the files the app shares are copied.</summary>
        public string SharedDirectory => Path.Combine(DataDirectory, "Shared");

        /// <summary>Where the mail drafts are written.</summary>
        public string MailDirectory => Path.Combine(DataDirectory, "Mail");

        /// <summary>Where the notifications are written.</summary>
        public string NotificationsDirectory => Path.Combine(DataDirectory, "Notifications");

        /// <summary>The app that runs.</summary>
        public ObvaVex.Commissioning.Mobile.UI.App App { get; private set; }

        /// <summary>Whether the app was closed (by itself or by <see cref="Close"/>).</summary>
        public bool IsClosed { get; private set; }

        /// <summary>Occurs when the app is closed.</summary>
        public event EventHandler Closed;

        /// <summary>The page the user sees (the top modal page, else the page shown inside the main page), or null.</summary>
        public Page ShownPage => FindShownPage(Application.Current);

        /// <summary>The popups open over the page, the top one last.</summary>
        public IReadOnlyList<PopupPage> Popups => PopupNavigation.Instance.PopupStack;

        /// <summary>
        /// Starts the app on the UI thread: the steps of the Android head's OnCreate, then the app's OnStart.
        /// </summary>
        /// <returns>The page the app shows.</returns>
        public Page Start(HostSettings settings)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (string.IsNullOrWhiteSpace(settings.DataDirectory))
                throw new ArgumentException("the data directory is not given", nameof(settings));
            return HostMainThread.Invoke(() => StartOnMainThread(settings));
        }

        private Page StartOnMainThread(HostSettings settings)
        {
            lock (syncRoot)
            {
                Host previous = Current;
                if (previous != null && previous != this)
                    previous.Dispose();
                Current = this;
            }

            Settings = settings;
            DataDirectory = Settings.FullDataDirectory;
            IsClosed = false;
            SetEnvironment();

            // A new process has no popups open: those an earlier host of this process left are closed.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAllAsync(false).GetAwaiter().GetResult();

            HostLog.Clear();
            HostLog.FilePath = Path.Combine(DataDirectory, "host.log");
            HostLog.ToConsole = Settings.Verbose;
            HostLog.Write($"start in {DataDirectory}");

            // Mono on Android has the Windows code pages (the backup is rewritten as windows-1252); .NET gets them here.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // The activity's constructor.
            BraneTorHead.SetCustomApplicationConstants();
            Settings.HeadConstants?.Invoke();

            // Registered before anything else so the rest of startup already runs under the app's unhandled exception
            // handling (once per process: the handler is static).
            if (!unhandledExceptionManagerRegistered)
            {
                ObvaVex.Commissioning.Mobile.UI.App.RegisterBaseUnhandledExceptionManager();
                unhandledExceptionManagerRegistered = true;
            }

            InitForms();

            DeleteNavigationHistory();
            CreateLogInfoFile();

            WorkspacePathsProvider.AppName = ApplicationConstants.AppName;
            ObvaVex.Communication.Constants.PathLogSerial = PathUtils.Combine(AppDataDirectory, "CommunicationLogs");

            InitIoC();

            ((HostPlatformService)IoC.Instance.Resolve<IPlatformService>()).ListenNetwork();

            // LoadApplication
            App = BraneTorHead.GetCustomApplicationInstance();
            WatchPages(App);

            // The NFC manager gets its tag source: the tag file.
            string tagFile = Path.GetFullPath(Settings.NfcTagFile ?? Path.Combine(DataDirectory, "nfc", "tag.bin"));
            Directory.CreateDirectory(Path.GetDirectoryName(tagFile));
            IoC.Instance.Resolve<BaseNFCManager>().SetNfcSource(new NFCFileSource(tagFile));

            if (Settings.BackgroundJobs)
                jobs = new HostJobs();

            // The activity's OnStart; then its page is on screen.
            App.SendStart();
            pagesShown = true;
            UpdateAppearedPages();

            Page shown = ShownPage;
            HostLog.Write($"shown page: {Describe(shown)}");
            return shown;
        }

        /// <summary>
        /// The page the user sees in <paramref name="application"/>: the top modal page, else the main page; inside a
        /// flyout page its detail, inside a navigation page its current page.
        /// </summary>
        public static Page FindShownPage(Application application)
        {
            Page page = application?.MainPage;
            if (page == null)
                return null;
            IReadOnlyList<Page> modals = page.Navigation?.ModalStack;
            if (modals != null && modals.Count > 0)
                page = modals[modals.Count - 1];

            while (true)
            {
                if (page is FlyoutPage flyout && flyout.Detail != null)
                    page = flyout.Detail;
                else if (page is NavigationPage navigation && navigation.CurrentPage != null)
                    page = navigation.CurrentPage;
                else if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
                    page = tabbed.CurrentPage;
                else
                    return page;
            }
        }

        /// <summary>
        /// What the platform's renderers do: a page that comes on screen (the main page, a pushed or modal page, a new
        /// detail) gets Appearing, a page that leaves it gets Disappearing.
        /// </summary>
        private void WatchPages(Application application)
        {
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    UpdateAppearedPages();
            };
            application.ModalPushed += (sender, e) => UpdateAppearedPages();
            application.ModalPopped += (sender, e) => UpdateAppearedPages();
            application.DescendantAdded += (sender, e) => Watch(e.Element as Page);
            application.DescendantAdded += (sender, e) => HostWebViewRenderer.Attach(e.Element);
        }

        /// <summary>
        /// Follows the pages shown inside <paramref name="page"/> if it holds others (once per page): a page that held
        /// its children before it came into the application (a detail set before its flyout became the main page)
        /// reports no descendant, so the pages on screen are followed as well.
        /// </summary>
        private void Watch(Page page)
        {
            if (!(page is NavigationPage || page is FlyoutPage || page is TabbedPage))
                return;
            lock (watchedPages)
            {
                if (!watchedPages.Add(page))
                    return;
            }
            page.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(NavigationPage.CurrentPage) || args.PropertyName == nameof(FlyoutPage.Detail))
                    UpdateAppearedPages();
            };
        }

        /// <summary>
        /// Sends Disappearing to the pages no longer on screen and Appearing to those now on it, on the UI thread, as the
        /// platform's renderers do (navigation may start on any thread here).
        /// </summary>
        private void UpdateAppearedPages()
        {
            if (HostMainThread.IsCurrent)
                UpdateAppearedPagesNow();
            else
                HostMainThread.Post(UpdateAppearedPagesNow);
        }

        private void UpdateAppearedPagesNow()
        {
            if (!pagesShown || App == null)
                return;

            // A modal page covers the main page.
            IReadOnlyList<Page> modals = App.MainPage?.Navigation?.ModalStack;
            Page page = modals == null || modals.Count == 0 ? App.MainPage : modals[modals.Count - 1];
            List<Page> shown = new List<Page>();
            while (page != null)
            {
                shown.Add(page);
                Watch(page);
                page = page is FlyoutPage flyout ? flyout.Detail
                    : page is NavigationPage navigation ? navigation.CurrentPage
                    : (page as TabbedPage)?.CurrentPage;
            }

            List<Page> gone = appearedPages.Where(item => !shown.Contains(item)).Reverse().ToList();
            List<Page> come = shown.Where(item => !appearedPages.Contains(item)).ToList();
            appearedPages.Clear();
            appearedPages.AddRange(shown);
            foreach (Page item in gone)
                item.SendDisappearing();
            // An Appearing handler may have navigated on: only a page still on screen appears.
            foreach (Page item in come)
                if (appearedPages.Contains(item))
                    item.SendAppearing();
        }

        /// <summary>Names <paramref name="page"/>: its type, its view model's type and its title.</summary>
        public static string Describe(Page page)
        {
            if (page == null)
                return "(none)";
            string text = page.GetType().Name;
            if (page.BindingContext != null)
                text += $" [{page.BindingContext.GetType().Name}]";
            if (!string.IsNullOrEmpty(page.Title))
                text += $" \"{page.Title}\"";
            return text;
        }

        /// <summary>Closes the app: it goes to sleep, as when its activity finishes.</summary>
        public void Close()
        {
            if (IsClosed)
                return;
            IsClosed = true;
            pagesShown = false;
            try
            {
                HostMainThread.Invoke(() => App?.SendSleep());
            }
            finally
            {
                jobs?.Dispose();
                jobs = null;
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closes the app and frees what the end of its process would (the local web server's port, and the port the
        /// process picked for it). The process's folders stay in the data directory (the app's work left running in the
        /// background still writes there); <see cref="RestoreEnvironment"/> gives them back.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (App != null)
                {
                    Close();

                    // What the end of the app's process frees: the local web server's port, which the next process picks
                    // anew (another socket may take this one meanwhile), and the app's handler of unobserved task
                    // exceptions (each app registers its own; work left running must not reach it).
                    IoC.Instance.Resolve<LocalServersManager>()?.StopListen();
                    typeof(LocalServersManager).GetField("currentPort", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
                    MethodInfo handler = typeof(ObvaVex.Commissioning.Mobile.UI.App).GetMethod("UnobservedTaskException", BindingFlags.NonPublic | BindingFlags.Instance);
                    System.Threading.Tasks.TaskScheduler.UnobservedTaskException -= (EventHandler<System.Threading.Tasks.UnobservedTaskExceptionEventArgs>)handler.CreateDelegate(typeof(EventHandler<System.Threading.Tasks.UnobservedTaskExceptionEventArgs>), App);
                }
            }
            finally
            {
                lock (syncRoot)
                {
                    if (Current == this)
                        Current = null;
                }
            }
        }

        /// <summary>Gives the process back the folders (environment variables) it had before <see cref="Start"/>.</summary>
        public void RestoreEnvironment()
        {
            foreach (KeyValuePair<string, string> pair in savedEnvironment)
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            savedEnvironment.Clear();
        }

        /// <summary>Applies the build's theme resources (the activity's SetCustomThemes).</summary>
        public void SetCustomThemes(ThemeEnum theme)
        {
            BraneTorHead.SetCustomThemes(theme);
        }

        /// <summary>
        /// Points the process's folders into the data directory, as they are the app's own folders on Android: home at
        /// Files, Personal and MyDocuments at Files/Documents, the configuration and data folders below home, the
        /// temporary folder at Cache; the Bluetooth LE stand-in gets its devices, the Xamarin.Essentials stand-in the data
        /// directory, the device kind, the picked file and the location. The folders are created, since .NET
        /// gives an empty path (the current directory) for a special folder that does not exist.
        /// </summary>
        private void SetEnvironment()
        {
            string config = Path.Combine(FilesDirectory, ".config");
            string data = Path.Combine(FilesDirectory, ".local", "share");
            foreach (string directory in new[] { DataDirectory, AppDataDirectory, FilesDirectory, DocumentsDirectory, config, data, CacheDirectory })
                Directory.CreateDirectory(directory);

            Set("HOME", FilesDirectory);
            Set("XDG_CONFIG_HOME", config);
            Set("XDG_DATA_HOME", data);
            Set("XDG_DOCUMENTS_DIR", DocumentsDirectory);
            Set("TMPDIR", CacheDirectory);
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Set("USERPROFILE", FilesDirectory);
                Set("TMP", CacheDirectory);
                Set("TEMP", CacheDirectory);
            }
            if (Settings.BleDevices != null)
                Set(HostSettings.BleDevicesVariable, Settings.BleDevices);

            // The stand-in of Xamarin.Essentials' Android layer (stubs/Xamarin.Essentials) reads its settings here.
            Set("OBVAVEX_HOST_DATA", DataDirectory);
            Set("OBVAVEX_HOST_TABLET", Settings.Tablet ? "1" : null);
            Set("OBVAVEX_HOST_PICK_FILE", Settings.PickFile);
            Set("OBVAVEX_HOST_LOCATION", Settings.Location);
        }

        private void Set(string name, string value)
        {
            if (!savedEnvironment.ContainsKey(name))
                savedEnvironment[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        /// <summary>The headless Xamarin.Forms platform (Forms.Init on Android).</summary>
        private void InitForms()
        {
            OSAppTheme theme = Settings.DarkTheme ? OSAppTheme.Dark : OSAppTheme.Light;
            Device.PlatformServices = new HeadlessPlatformServices(Path.Combine(FilesDirectory, ".forms"), theme);
            Device.Info = Settings.Tablet
                ? new HeadlessDeviceInfo(new Size(1280, 800), 2)
                : new HeadlessDeviceInfo(new Size(411, 731), 2.625);
            Device.SetIdiom(Settings.Tablet ? Xamarin.Forms.TargetIdiom.Tablet : Xamarin.Forms.TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
        }

        /// <summary>Navigation history is cleared on every launch, so the history file only covers this run.</summary>
        private void DeleteNavigationHistory()
        {
            string filePath = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NavigationLogs", "nav-history.txt");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Writes the file of log details (device GUID, version, platform); the GUID of an earlier run is kept.
        /// </summary>
        private void CreateLogInfoFile()
        {
            string logInfosFolder = PathUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "LogInfos");
            string filePath = PathUtils.Combine(logInfosFolder, "logInfos.nfo");

            Directory.CreateDirectory(logInfosFolder);

            MobileWorkspace.DEV_GUID = null;
            if (File.Exists(filePath))
            {
                var fileString = File.ReadLines(filePath).FirstOrDefault()?.Split(':');
                MobileWorkspace.DEV_GUID = fileString != null && fileString.Length == 2 ? fileString[1] : null;
            }

            if (string.IsNullOrEmpty(MobileWorkspace.DEV_GUID) || !Guid.TryParse(MobileWorkspace.DEV_GUID, out _))
            {
                MobileWorkspace.DEV_GUID = Guid.NewGuid().ToString();
            }

            File.WriteAllLines(filePath, new List<string>
            {
                "Device_Guid:" + MobileWorkspace.DEV_GUID,
                ApplicationConstants.AppName + "_Version:" + BraneTorHead.AppVersion,
                $"{ApplicationConstants.AppName}_Build:{BraneTorHead.AppBuild}",
                "Platform:" + BraneTorHead.PlatformName,
                "Device_Product:" + RuntimeInformation.OSArchitecture,
                "Device_Model:" + Environment.MachineName,
                "Device_Id:" + Environment.MachineName,
                "OS_SDK_INT:" + Environment.Version,
                "OS_Version:" + RuntimeInformation.OSDescription,
            });
        }

        /// <summary>
        /// Fills the container: the assemblies, the navigator, the app's own services (App.InitIoC), then the platform
        /// services of this machine. The platform service is registered first as well, so the app's folders are the
        /// host's while App.InitIoC runs (on Android they are set before it).
        /// </summary>
        private void InitIoC()
        {
            IoC.Instance.Reset();

            BraneTorHead.LoadCustomAssemblies();
            IoC.Instance.AddCustomAssembly(typeof(FakeNavigableView<>).Assembly);
            IoC.Instance.AddCustomAssembly(typeof(ObvaVex.Commissioning.Mobile.UI.App).Assembly);
            IoC.Instance.AddCustomAssembly(Assembly.GetExecutingAssembly());

            IoC.Instance.Register<IMobileNavigator, MainMasterDetailPage>();
            IoC.Instance.Register<IPlatformService, HostPlatformService>();

            ObvaVex.Commissioning.Mobile.UI.App.InitIoC();

            IoC.Instance.Register<IDispatcherService, HostDispatcherService>();
            IoC.Instance.Register<BaseNFCManager, HostNFCManager>();
            IoC.Instance.Register<IWifiService, HostWifiService>();
            IoC.Instance.Register<IResourceStreamer, HostResourceStreamer>();
            IoC.Instance.Register<IDialogService, HostDialogService>();
            IoC.Instance.Register<IPdfOpener, HostPdfOpener>();
            IoC.Instance.Register<LanguageService, HostLanguageService>(false);
            IoC.Instance.Register<IMailSender, HostMailSender>(false);
            IoC.Instance.Register<IPlatformService, HostPlatformService>();
            IoC.Instance.Register<ObvaVex.Mobile.Services.Contracts.INotificationsUtility, HostNotificationsUtility>();
            IoC.Instance.Register<ObvaVex.Commissioning.Contracts.IStoreService, HostStoreService>(false);
            IoC.Instance.Register<IGeolocationService, MobileGeolocationService>();
            IoC.Instance.Register<IBluetoothService, HostBluetoothService>();
            IoC.Instance.Register<IUpdateService, HostUpdateService>(singleton: true);
            IoC.Instance.Register<IContextMenuService, HostContextMenuService>();
            IoC.Instance.Register<IIdiomService, DefaultIdiomService>(false);
            IoC.Instance.Register<ICloseApplication, HostCloseApplicationService>(false);
            IoC.Instance.Register<ObvaVex.Mobile.Contracts.IWebViewInfo, HostWebViewInfo>(false);
            IoC.Instance.Register<ITextToSpeechService, HostTextToSpeechService>(false);
            IoC.Instance.Register<INotificationService, HostNotificationService>(false);
            IoC.Instance.Register<IBaseUrl, HostBaseUrl>(false);
            IoC.Instance.Register<IToPdfService, HostToPdfService>();
            IoC.Instance.Register<IOrientationService, HostOrientationService>();
            IoC.Instance.Register<ObvaVex.Commissioning.Services.Contracts.IInfoService, HostInfoService>();
            IoC.Instance.Register<IPermissionsService, HostPermissionsService>(false);
            IoC.Instance.Register<ObvaVex.Commissioning.Contracts.IAssetsOrBundleResourcesReader, HostAssetsReader>(false);
            IoC.Instance.Register<IWakeLockService, DefaultWakeLockService>(false);
        }
    }
}
