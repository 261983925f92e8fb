/*
 * Boots the app. The constructor applies the saved or system colour theme, sets per-platform font
 * resources and sets the culture. On a background task it copies the bundled .tdef definitions
 * into the targets folder and then loads them. It then hooks the task exception events and picks
 * the first screen from registry state: the disclaimer, the first-setup wizard, a news page
 * reached through a push redirect, or home. The lifecycle overrides keep a shared sleep flag on
 * the dialog service and switch HTTP monitoring, so the page appear and disappear hooks fire once
 * per sleep and resume cycle. Every unhandled, unobserved or task exception ends in one static
 * writer that saves a text crash log into a queue folder per source and version.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using ObvaVex;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Services;
using ObvaVex.Utils;
using ObvaVex.Commissioning;
using ObvaVex.CloudServices;
using ObvaVex.Commissioning.Services;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Services;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.WebServices;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Http;

namespace ObvaVex.Commissioning.Mobile.UI
{   
    public partial class App : Application
    {
        /// <summary>
        /// Resolved from the container on first read and cached in the field below, so every later
        /// access returns the same instance. SetAppTheme, the bundled-target task, OnStart and
        /// OpenLandingPage all share it.
        /// </summary>
        protected IRegistryService RegistryService => registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());
        private IRegistryService registryService = null;

        /// <summary>
        /// Uses the same lazy pattern as RegistryService. Only OnStart uses it, to start listening
        /// each time the app starts.
        /// </summary>
        protected LocalServersManager LocalServersManager => localServersManager ?? (localServersManager = IoC.Instance.Resolve<LocalServersManager>());
        private LocalServersManager localServersManager = null;

        /// <summary>
        /// Cast with as, so the cached value is null when the registered IDialogService is some
        /// other type. The lifecycle methods read and write its IsSleeping flag.
        /// </summary>
        protected MobileDialogService DialogService => dialogService ?? (dialogService = IoC.Instance.Resolve<IDialogService>() as MobileDialogService);
        private MobileDialogService dialogService = null;
        /// <summary>
        /// When this is set before OpenLandingPage reaches the ordinary path, this view model
        /// appears instead of the one built by HomeViewModelFactory.
        /// </summary>
        static public BaseMobileNavigableViewModel InitialViewModel { get; set; }
        /// <summary>
        /// OnSleep and OnResume call the forced appearing and disappearing hooks on whatever page
        /// is stored here; a null value skips them.
        /// </summary>
        static public BaseNavigableContentPage CurrentPage { get; set; }
        /// <summary>
        /// Both maps are filled by InitThemes and must hold every key that SetTheme reads,
        /// otherwise the indexer there throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> LightTheme = new Dictionary<string, string>();
        private Dictionary<string, string> DarkTheme = new Dictionary<string, string>();

        public App()
        {
            // InitializeComponent loads the XAML resources first, so the theme and font values
            // written next replace any entries with the same keys.
            InitializeComponent();
            SetAppTheme();

            // iOS resolves fonts by family name, while Android needs the asset file name with
            // .ttf. On any other platform the XAML values stay as they are.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Resources["FontRegular"] = "Roboto-Regular";
                Resources["FontBold"] = "Roboto-Bold";
                Resources["FontLight"] = "Roboto-Light";
            }

            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Resources["FontRegular"] = "Roboto-Regular.ttf";
                Resources["FontBold"] = "Roboto-Bold.ttf";
                Resources["FontLight"] = "Roboto-Light.ttf";
            }

            // Runs after the theme and fonts and before the language is set.
            CustomInitializations();

            //Sets the current culture to use the selected language
            IoC.Instance.Resolve<Services.LanguageService>().SetLanguage(null);

            //Copy all bundled targets 
            Task.Run(() =>
            {
                // Embedded resources are looked up in the assembly that declares Mobile.Constants,
                // whose namespace also prefixes their names.
                var assembly = Assembly.GetAssembly(typeof(Mobile.Constants));

                // Example: with namespace N, a resource named "N.Assets.pump.tdef" passes the
                // filter below and becomes the file "pump.tdef" in TargetsDir once the prefix is
                // replaced with an empty string.
                string rootPathResources = $"{typeof(Mobile.Constants).Namespace}.Assets.";

                // Recupera última versão em esta tivemos sucesso ao atualizar os ativos abaixo.
                RegistryService.TryGetValue<string>("LastApplicationVersion", out var lastVersionAssetsUpdate, null);

                // Versão da aplicação atual.
                var appVersion = IoC.Instance.Resolve<IPlatformService>().AssemblyVersion;

                // Only names that start with the Assets prefix and end in .tdef are copied; other
                // embedded resources are ignored.
                foreach (var resourceName in assembly.GetManifestResourceNames().Where(name => name.StartsWith(rootPathResources) && name.EndsWith(".tdef")))
                {
                    // Replace removes every occurrence of the prefix in the name, not only the
                    // leading one.
                    string filePath = PathUtils.Combine(Commissioning.CommissioningConstants.TargetsDir, resourceName.Replace(rootPathResources, string.Empty));

                    // Remove o arquivo se a versão da aplicação for diferente e se o arquivo já existir.
                    if (appVersion != lastVersionAssetsUpdate && File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    // Example: if the stored version is "1.0" and the app runs "1.1", each
                    // existing file was just deleted, so all are rewritten. If both are "1.1",
                    // existing files are kept and only missing ones are restored. On a first run
                    // the stored value is null, so everything is copied.
                    if (!File.Exists(filePath))
                    {
                        // CreateDirectory leaves an existing folder as it is, so repeating it for
                        // each file has no further effect.
                        Directory.CreateDirectory(Commissioning.CommissioningConstants.TargetsDir);

                        // Both streams are disposed by the using blocks, so each new file is
                        // closed before TargetsInfoManager reads the folder.
                        using (Stream resource = assembly.GetManifestResourceStream(resourceName))
                        {
                            using (FileStream file = File.Create(filePath))
                            {
                                resource.CopyTo(file);
                            }
                        }
                    }
                }

                // Atualiza a última versão em que tivemos sucesso ao atualizar os ativos.
                RegistryService.TrySetValue<string>("LastApplicationVersion", appVersion);

                // Load all target definitions
                IoC.Instance.Resolve<TargetsInfoManager>().LoadTargetsInfo(Commissioning.CommissioningConstants.TargetsDir);
            });

            //Register the unhandled task exception handler
            IoC.Instance.Resolve<ITaskService>().UnhandledTaskException += UnhandledTaskException;

            //Register the unobserved task exception handler
            TaskScheduler.UnobservedTaskException += UnobservedTaskException;

            // On iOS MainPage is set to an empty Page before the landing view model appears; other
            // platforms leave MainPage untouched here.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                MainPage = new Page();
            }

            // Runs synchronously in the constructor, while the bundled-target copy may still be
            // running on its background task.
            OpenLandingPage();
        }

        /// <summary>
        /// Métodos abaixo devem apenas invocar/executar referências aos serviços a
        /// serem iniciados em primeiro plano. Caso venham a ser assíncronos, projetar como se fosse livre
        /// threading. Serviços que demandem tempo de inicialização devem disparar em um outro hilo
        /// ou de maneira lazy.
        /// https://learn.microsoft.com/pt-br/xamarin/xamarin-forms/app-fundamentals/application-class#application-lifecycle-methods
        /// </summary>
        protected override void OnStart()
        {
            // LoggerTrace text written here later ends up in crash logs, because
            // CurrentDomain_UnhandledException appends it.
            LoggerTrace.Write($"{nameof(OnStart)}: Application [{DateTime.UtcNow}]");

            // Background work first awaits the old-log cleanup and then compares the stored log
            // database version with the current one. OnStart goes on to the lines below without
            // waiting for it.
            Task.Run(async () =>
            {
                // With no current workspace the ?. yields null and nothing is awaited.
                Task clearLogsTask = ((WorkspaceDesignerViewModel)MobileWorkspace.Current)?.ClearOldCachedLogs();
                if (clearLogsTask != null)
                    await clearLogsTask;
                // Exceptions from the version check are caught and dropped here, so they never
                // reach the task exception handlers.
                try
                {
                    // With the default of -1, a first run with no stored key counts as a mismatch
                    // unless GetDBVersion also returns -1. Example: stored 2 and current 3 removes
                    // every registry key starting with "DataLog-", stores 3, then deletes the
                    // database. Stored 3 and current 3 does nothing.
                    RegistryService.TryGetValue<int>(key: "LogMgmtDBVersion", value: out var logMgmtDBVersion, defaultValue: -1);
                    int currentLogMgmtDBVersion = IoC.Instance.Resolve<ILogsDbService>().GetDBVersion();

                    if(logMgmtDBVersion != currentLogMgmtDBVersion)
                    {
                        // ToList takes a snapshot of the matching keys before RemoveMultiple
                        // changes the registry.
                        List<string> keysToRemove = RegistryService.GetKeys().Where(k => k.StartsWith(@"DataLog-")).ToList();
                        RegistryService.RemoveMultiple(keysToRemove);
                        RegistryService.TrySetValue(key: "LogMgmtDBVersion", value: currentLogMgmtDBVersion);
                        await IoC.Instance.Resolve<ILogsDbService>().DeleteDB();
                    }
                }
                catch (Exception)
                {
                }
            });
            // Started on every OnStart; nothing in this class stops it in OnSleep.
            LocalServersManager.StartListen();

            // Starting clears the flag without raising ForcedOnAppearing; that hook fires only in
            // OnResume after an OnSleep has set the flag.
            DialogService.IsSleeping = false;

            // HTTP monitoring is on while the app is in the foreground and is turned off in
            // OnSleep.
            BaseHttpManager.MonitoringEnabled = true;
        }

        protected override void OnSleep()
        {
            LoggerTrace.Write($"{nameof(OnSleep)}: Application [{DateTime.UtcNow}]");

            // The flag is set just below in every case, so a second OnSleep with no resume in
            // between finds it true and skips the hook.
            if (!DialogService.IsSleeping)
            {
                // we only need to raise the UI events ONCE. 
                CurrentPage?.ForcedOnDisappearing();
            }
            DialogService.IsSleeping = true;

            // Mirrors OnStart and OnResume, which turn monitoring back on.
            BaseHttpManager.MonitoringEnabled = false;
        }

        protected override void OnResume()
        {
            LoggerTrace.Write($"{nameof(OnResume)}: Application [{DateTime.UtcNow}]");

            // ForcedOnAppearing fires only if the app was marked asleep, so a resume that follows
            // OnStart or another resume raises nothing.
            if (DialogService.IsSleeping)
            {
                CurrentPage?.ForcedOnAppearing();
            }

            DialogService.IsSleeping = false;

            BaseHttpManager.MonitoringEnabled = true;
        }

        /// <summary>
        /// Lets other code run the resume path. Because of the IsSleeping check, calling it while
        /// already awake only logs and re-enables monitoring.
        /// </summary>
        public void ResumeApplication() => OnResume();

        /// <summary>
        /// Static and separate from the constructor. It registers the services that the constructor
        /// and lifecycle methods resolve, so it must run before App is created.
        /// </summary>
        public static void InitIoC()
        {
            // Assigned as a delegate, so ApplicationSettings.WelsaliaPublicTenant is read each time
            // the tenant is requested, and the literal is used whenever it is null.
            ContentManagerApi.PUBLIC_TENANT = () =>
            {
                return ApplicationSettings.WelsaliaPublicTenant ?? "shared.tenant.example";
            };

            //Services
            IoC.Instance.Register<TargetsInfoManager>(true);
            IoC.Instance.Register<LocalServersManager>(true);
            IoC.Instance.Register<ConversionService>(true);
            IoC.Instance.Register<IRegistryService, MobileSettingsService>(true);
            IoC.Instance.Register<AtviseManager>(true);

            //Register mobile loading service
            IoC.Instance.Register<ILoadingService, MobileLoadingService>(true);
            IoC.Instance.Register<ITargetsManager, TargetsManager>(true);
            IoC.Instance.Register<TextMessageViewModel>(true);
            IoC.Instance.Register<CommunicationStatusService>(true);
            IoC.Instance.Register<LegacyManager>(true);
            IoC.Instance.Register<ITaskService, TaskService>(true);
            IoC.Instance.Register<ILoggerService, TraceLoggerService>(true);

            IoC.Instance.Register<IPosixZoneService, DefaultPosixZoneService>(true);

            IoC.Instance.Register<ILogsDbService, LogsDatabase>(true);

            IoC.Instance.Register<MultistateService>(true);

            IoC.Instance.Register<IPopupService, PopupService>(true);

            // These two registrations pass no flag, unlike the ones above.
            IoC.Instance.Register<Commissioning.Contracts.IResourcesDictionaryService, ResourcesDictionaryService>();
            IoC.Instance.Register<IConnectivityProfilesService, DefaultConnectivityProfilesService>();

            // Runs last, once every registration in this method is in place.
            BackupViewModel.FailsaveRegistryData();
        }

        /// <summary>
        /// Register the mobile unhandled exception manager
        /// </summary>
        public static void RegisterBaseUnhandledExceptionManager()
        {
            // Only the AppDomain event is hooked here, through a static handler. The task events
            // are subscribed per instance in the constructor, so this handler can be in place
            // before any App exists.
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
        }

        /// <summary>
        /// Fills both maps once; Dictionary.Add throws on an existing key, so a second call on the
        /// same instance would fail. Colour values use Color.FromHex notation, where eight hex
        /// digits put the alpha byte first. The animation and icon entries are file names chosen
        /// per theme.
        /// </summary>
        private void InitThemes()
        {
            //light theme
            LightTheme.Add(key: "PrimaryBackgroundColor", value: "#D8DAE7"); //primaryLight
            LightTheme.Add(key: "PrimaryTextIconColor", value: "#3B4961"); //primaryColor
            LightTheme.Add(key: "PrimaryTextIconDisabledColor", value: "#663B4961"); //primaryColor6
            LightTheme.Add(key: "PrimaryDescriptionColor", value: "#979797"); // textLighter
            LightTheme.Add(key: "PrimaryAlarmsColor", value: "#DE1817"); //red4
            LightTheme.Add(key: "SecondaryBackgroundColor", value: "#3B4961");//primaryColor
            LightTheme.Add(key: "SecondaryTextIconColor", value: "#FFFFFF"); //white
            LightTheme.Add(key: "SecondaryTextIconDisabledColor", value: "#66FFFFFF"); //white6
            LightTheme.Add(key: "GradientColor1", value: "#3B4961"); //primaryColor
            LightTheme.Add(key: "GradientColor2", value: "#6C7688");//primaryLighter
            LightTheme.Add(key: "GradientTextIconColor", value: "#FFFFFF"); //white
            LightTheme.Add(key: "GradientTextIconDisabledColor", value: "#66FFFFFF"); //white6
            LightTheme.Add(key: "CardBackgroundColor", value: "#FFFFFF"); // white
            LightTheme.Add(key: "CardTextIconColor", value: "#3B4961"); // primaryColor
            LightTheme.Add(key: "CardTextIconDisabledColor", value: "#663B4961"); //primaryColor6
            LightTheme.Add(key: "CardDescriptionColor", value: "#979797");//textLighter
            LightTheme.Add(key: "CardAlarmsColor", value: "#DE1817"); //red4
            LightTheme.Add(key: "BaseSeparatorColor", value: "#000000"); // black
            LightTheme.Add(key: "BaseBackgroundColor", value: "#F1F2F7"); // primaryLightest
            LightTheme.Add(key: "BaseBackgroundDisabledColor", value: "#66F1F2F7"); //primaryLightest6
            LightTheme.Add(key: "BaseSecondaryBackgroundColor", value: "#1A3B4961"); //primaryColor10
            LightTheme.Add(key: "BaseTextIconColor", value: "#3B4961"); // primaryColor
            LightTheme.Add(key: "BaseTextIconDisabledColor", value: "#663B4961"); //primaryColor6
            LightTheme.Add(key: "BaseDescriptionColor", value: "#979797");//textLighter
            LightTheme.Add(key: "BaseAlarmsColor", value: "#DE1817"); //red6
            LightTheme.Add(key: "BaseOkColor", value: "#70B62F"); // green6
            LightTheme.Add(key: "BaseUpdateColor", value: "#0C95F9"); // blue6
            LightTheme.Add(key: "BaseAxisLineColor", value: "#979797");//textLighter
            LightTheme.Add(key: "BaseTooltipBackgroundColor", value: "#FFFFFF"); //white
            LightTheme.Add(key: "BaseTooltipTextColor", value: "#777");//lighterDark
            LightTheme.Add(key: "BaseActionMenuBackgroundColor", value: "#F1F2F7");//primaryLightest
            LightTheme.Add(key: "BaseSwitchThumbColor", value: "#FFFFFF");//white
            LightTheme.Add(key: "DialogTransparentBackgroundColor", value: "#80000000");//dialogTransparent
            LightTheme.Add(key: "PdfAccentColor", value: "#3B4961");//primaryColor
            LightTheme.Add(key: "Export_TextColor", value: "#3B4961");//primaryColor;
            LightTheme.Add(key: "Export_PrimaryLineColor", value: "#3B4961");//primaryColor;
            LightTheme.Add(key: "LandingPageAnimationTop1", value: "AutoConnect_Cloud_In.json");
            LightTheme.Add(key: "LandingPageAnimationTop2", value: "AutoConnect_Cloud_Out.json");
            LightTheme.Add(key: "LandingPageAnimationBottom1", value: "AutoConnect_Cell_In.json");
            LightTheme.Add(key: "LandingPageAnimationBottom2", value: "AutoConnect_Cell_Loop.json");
            LightTheme.Add(key: "ConnectionAnimation", value: "connection-animation.json");
            LightTheme.Add(key: "LoaderRing", value: "loader-ring.json");
            LightTheme.Add(key: "MagicWandAnimation", value: "magic-wand-animation.json");
            LightTheme.Add(key: "NfcAnimation", value: "nfc-animation.json");
            LightTheme.Add(key: "IcToolbarMenu", value: "ic_toolbar_menu.png");
            LightTheme.Add(key: "IcToolbarAlarms", value: "ic_toolbar_alarms.png");
            LightTheme.Add(key: "IcToolbarAlert", value: "ic_toolbar_alert.png");
            LightTheme.Add(key: "IcToolbarApply", value: "ic_toolbar_apply.png");
            LightTheme.Add(key: "IcToolbarApplyChanges", value: "ic_toolbar_apply_changes.png");
            LightTheme.Add(key: "IcToolbarSave", value: "ic_toolbar_save.png");
            LightTheme.Add(key: "IcToolbarSend", value: "ic_toolbar_send.png");
            LightTheme.Add(key: "IcToolbarFullscreen", value: "ic_toolbar_fullscreen.png");
            LightTheme.Add(key: "RemoteLogo", value: "remote_logo.png");
            //dark theme
            DarkTheme.Add(key: "PrimaryBackgroundColor", value: "#424242"); //primaryLight
            // Keys mirror the light set one for one, so SetTheme finds each of them in either map.
            DarkTheme.Add(key: "PrimaryTextIconColor", value: "#E7E7E7"); //primaryColor
            DarkTheme.Add(key: "PrimaryTextIconDisabledColor", value: "#66E7E7E7"); //primaryColor6
            DarkTheme.Add(key: "PrimaryDescriptionColor", value: "#B5B5B5"); // textLighter
            DarkTheme.Add(key: "PrimaryAlarmsColor", value: "#DE1817"); //red4
            DarkTheme.Add(key: "SecondaryBackgroundColor", value: "#2B2B2B");//primaryColor
            DarkTheme.Add(key: "SecondaryTextIconColor", value: "#E7E7E7"); //white
            DarkTheme.Add(key: "SecondaryTextIconDisabledColor", value: "#66E7E7E7"); //white6
            DarkTheme.Add(key: "GradientColor1", value: "#1C1C1C"); //primaryColor
            DarkTheme.Add(key: "GradientColor2", value: "#767676");//primaryLighter
            DarkTheme.Add(key: "GradientTextIconColor", value: "#E7E7E7"); //white
            DarkTheme.Add(key: "GradientTextIconDisabledColor", value: "#66E7E7E7"); //white6
            DarkTheme.Add(key: "CardBackgroundColor", value: "#424242"); // white
            DarkTheme.Add(key: "CardTextIconColor", value: "#E7E7E7"); // primaryColor
            DarkTheme.Add(key: "CardTextIconDisabledColor", value: "#66E7E7E7"); //primaryColor6
            DarkTheme.Add(key: "CardDescriptionColor", value: "#B5B5B5");//textLighter
            DarkTheme.Add(key: "CardAlarmsColor", value: "#DE1817"); //red4
            DarkTheme.Add(key: "BaseSeparatorColor", value: "#FFFFFF"); // black
            DarkTheme.Add(key: "BaseBackgroundColor", value: "#1C1C1C"); // primaryLightest
            DarkTheme.Add(key: "BaseBackgroundDisabledColor", value: "#661C1C1C"); //primaryLightest6
            DarkTheme.Add(key: "BaseSecondaryBackgroundColor", value: "#1AE7E7E7"); //primaryColor10
            DarkTheme.Add(key: "BaseTextIconColor", value: "#E7E7E7"); // primaryColor
            DarkTheme.Add(key: "BaseTextIconDisabledColor", value: "#66E7E7E7"); //primaryColor6
            DarkTheme.Add(key: "BaseDescriptionColor", value: "#B5B5B5");//textLighter
            DarkTheme.Add(key: "BaseAlarmsColor", value: "#DE1817"); //red6
            DarkTheme.Add(key: "BaseOkColor", value: "#70B62F"); // green6
            DarkTheme.Add(key: "BaseUpdateColor", value: "#0C95F9"); // blue6
            DarkTheme.Add(key: "BaseAxisLineColor", value: "#979797");//textLighter
            DarkTheme.Add(key: "BaseTooltipBackgroundColor", value: "#424242"); //white
            DarkTheme.Add(key: "BaseTooltipTextColor", value: "#979797");//lighterDark
            DarkTheme.Add(key: "BaseActionMenuBackgroundColor", value: "#1C1C1C");//primaryLightest
            DarkTheme.Add(key: "BaseSwitchThumbColor", value: "#424242");//white
            DarkTheme.Add(key: "DialogTransparentBackgroundColor", value: "#802C2C2C");//dialogTransparent
            DarkTheme.Add(key: "PdfAccentColor", value: "#1C1C1C");//primaryLightest
            DarkTheme.Add(key: "Export_TextColor", value: "#1C1C1C");//primaryLightest;
            DarkTheme.Add(key: "Export_PrimaryLineColor", value: "#1C1C1C");//primaryLightest;
            DarkTheme.Add(key: "LandingPageAnimationTop1", value: "AutoConnect_Dark_Cloud_In.json");
            DarkTheme.Add(key: "LandingPageAnimationTop2", value: "AutoConnect_Dark_Cloud_Out.json");
            DarkTheme.Add(key: "LandingPageAnimationBottom1", value: "AutoConnect_Dark_Cell_In.json");
            DarkTheme.Add(key: "LandingPageAnimationBottom2", value: "AutoConnect_Dark_Cell_Loop.json");
            DarkTheme.Add(key: "ConnectionAnimation", value: "connection-animation-dark.json");
            DarkTheme.Add(key: "LoaderRing", value: "loader-ring-dark.json");
            DarkTheme.Add(key: "MagicWandAnimation", value: "magic-wand-animation-dark.json");
            DarkTheme.Add(key: "NfcAnimation", value: "nfc-animation-dark.json");
            DarkTheme.Add(key: "IcToolbarMenu", value: "ic_toolbar_menu_dark.png");
            DarkTheme.Add(key: "IcToolbarAlarms", value: "ic_toolbar_alarms_dark.png");
            DarkTheme.Add(key: "IcToolbarAlert", value: "ic_toolbar_alert_dark.png");
            DarkTheme.Add(key: "IcToolbarApply", value: "ic_toolbar_apply_dark.png");
            DarkTheme.Add(key: "IcToolbarApplyChanges", value: "ic_toolbar_apply_changes_dark.png");
            DarkTheme.Add(key: "IcToolbarSave", value: "ic_toolbar_save_dark.png");
            DarkTheme.Add(key: "IcToolbarSend", value: "ic_toolbar_send_dark.png");
            DarkTheme.Add(key: "IcToolbarFullscreen", value: "ic_toolbar_fullscreen_dark.png");
            DarkTheme.Add(key: "RemoteLogo", value: "remote_logo_dark.png");
        }

        /// <summary>
        /// Any value other than Dark, NotDefined included, selects the light set. The method swaps
        /// the resource values, sets UserAppTheme to match, and then recolours the navigation bar.
        /// </summary>
        public void SelectTheme(ThemeEnum theme)
        {
            if(theme != ThemeEnum.Dark)
            {
                SetTheme(LightTheme);

                Application.Current.UserAppTheme = OSAppTheme.Light;
            }
            else
            {
               
                SetTheme(DarkTheme);
               


                Application.Current.UserAppTheme = OSAppTheme.Dark;
            }

            // The navigation page holds plain copies of the colours, so they are assigned again
            // after each swap. When MainPage is not a MainMasterDetailPage with a
            // MainNavigationPage detail, the chain yields null and this step is skipped.
            MainNavigationPage mainNavigationPage = ((Application.Current?.MainPage as MainMasterDetailPage)?.Detail as MainNavigationPage);
            if (mainNavigationPage != null)
            {
                // These casts rely on SetTheme having stored Color objects under these keys.
                mainNavigationPage.BarBackgroundColor = (Color)Current.Resources["PrimaryBackgroundColor"];
                 mainNavigationPage.BackgroundColor = (Color)Current.Resources["PrimaryBackgroundColor"];
                mainNavigationPage.BarTextColor = (Color)Current.Resources["PrimaryTextIconColor"];
            }
        }

        /// <summary>
        /// Copies each theme entry into the application resources: colour keys go through
        /// Color.FromHex, and animation and icon keys are stored as file-name strings. Replacing
        /// the resource values lets elements that use DynamicResource pick up the change. A key
        /// absent from the given map throws KeyNotFoundException and stops the copy part way
        /// through.
        /// </summary>
        private void SetTheme(Dictionary<string, string> theme)
        {
            Current.Resources["PrimaryBackgroundColor"] = Color.FromHex(theme["PrimaryBackgroundColor"]);
            Current.Resources["PrimaryTextIconColor"] = Color.FromHex(theme["PrimaryTextIconColor"]);
            Current.Resources["PrimaryTextIconDisabledColor"] = Color.FromHex(theme["PrimaryTextIconDisabledColor"]);
            Current.Resources["PrimaryDescriptionColor"] = Color.FromHex(theme["PrimaryDescriptionColor"]);
            Current.Resources["PrimaryAlarmsColor"] = Color.FromHex(theme["PrimaryAlarmsColor"]);
            Current.Resources["SecondaryBackgroundColor"] = Color.FromHex(theme["SecondaryBackgroundColor"]);
            Current.Resources["SecondaryTextIconColor"] = Color.FromHex(theme["SecondaryTextIconColor"]);
            Current.Resources["SecondaryTextIconDisabledColor"] = Color.FromHex(theme["SecondaryTextIconDisabledColor"]);           
            Current.Resources["GradientColor1"] = Color.FromHex(theme["GradientColor1"]);
            Current.Resources["GradientColor2"] = Color.FromHex(theme["GradientColor2"]);
            Current.Resources["GradientTextIconColor"] = Color.FromHex(theme["GradientTextIconColor"]);
            Current.Resources["GradientTextIconDisabledColor"] = Color.FromHex(theme["GradientTextIconDisabledColor"]);
            Current.Resources["BaseSeparatorColor"] = Color.FromHex(theme["BaseSeparatorColor"]);
            Current.Resources["BaseBackgroundColor"] = Color.FromHex(theme["BaseBackgroundColor"]);
            Current.Resources["BaseSecondaryBackgroundColor"] = Color.FromHex(theme["BaseSecondaryBackgroundColor"]);
            Current.Resources["BaseTextIconColor"] = Color.FromHex(theme["BaseTextIconColor"]);
            Current.Resources["BaseTextIconDisabledColor"] = Color.FromHex(theme["BaseTextIconDisabledColor"]);
            Current.Resources["BaseDescriptionColor"] = Color.FromHex(theme["BaseDescriptionColor"]);
            Current.Resources["BaseAxisLineColor"] = Color.FromHex(theme["BaseAxisLineColor"]);
            Current.Resources["BaseTooltipBackgroundColor"] = Color.FromHex(theme["BaseTooltipBackgroundColor"]);
            Current.Resources["BaseTooltipTextColor"] = Color.FromHex(theme["BaseTooltipTextColor"]);
            Current.Resources["BaseActionMenuBackgroundColor"] = Color.FromHex(theme["BaseActionMenuBackgroundColor"]);
            Current.Resources["BaseAlarmsColor"] = Color.FromHex(theme["BaseAlarmsColor"]);
            Current.Resources["BaseOkColor"] = Color.FromHex(theme["BaseOkColor"]);
            Current.Resources["BaseUpdateColor"] = Color.FromHex(theme["BaseUpdateColor"]);
            Current.Resources["BaseSwitchThumbColor"] = Color.FromHex(theme["BaseSwitchThumbColor"]);
            Current.Resources["CardBackgroundColor"] = Color.FromHex(theme["CardBackgroundColor"]);
            Current.Resources["CardTextIconColor"] = Color.FromHex(theme["CardTextIconColor"]);
            Current.Resources["CardTextIconDisabledColor"] = Color.FromHex(theme["CardTextIconDisabledColor"]);
            Current.Resources["CardDescriptionColor"] = Color.FromHex(theme["CardDescriptionColor"]);
            Current.Resources["CardAlarmsColor"] = Color.FromHex(theme["CardAlarmsColor"]);
            Current.Resources["DialogTransparentBackgroundColor"] = Color.FromHex(theme["DialogTransparentBackgroundColor"]);
            Current.Resources["PdfAccentColor"] = Color.FromHex(theme["PdfAccentColor"]);
            Current.Resources["Export_TextColor"] = Color.FromHex(theme["Export_TextColor"]);
            Current.Resources["Export_PrimaryLineColor"] = Color.FromHex(theme["Export_PrimaryLineColor"]);
            // From here on the values are file names, stored unchanged as strings.
            Current.Resources["LandingPageAnimationTop1"] = theme["LandingPageAnimationTop1"];
            Current.Resources["LandingPageAnimationTop2"] = theme["LandingPageAnimationTop2"];
            Current.Resources["LandingPageAnimationBottom1"] = theme["LandingPageAnimationBottom1"];
            Current.Resources["LandingPageAnimationBottom2"] = theme["LandingPageAnimationBottom2"];
            Current.Resources["ConnectionAnimation"] = theme["ConnectionAnimation"];
            Current.Resources["LoaderRing"] = theme["LoaderRing"];
            Current.Resources["MagicWandAnimation"] = theme["MagicWandAnimation"];
            Current.Resources["NfcAnimation"] = theme["NfcAnimation"];
            Current.Resources["IcToolbarMenu"] = theme["IcToolbarMenu"];
            Current.Resources["IcToolbarAlarms"] = theme["IcToolbarAlarms"];
            Current.Resources["IcToolbarAlert"] = theme["IcToolbarAlert"];
            Current.Resources["IcToolbarApply"] = theme["IcToolbarApply"];
            Current.Resources["IcToolbarApplyChanges"] = theme["IcToolbarApplyChanges"];
            Current.Resources["IcToolbarSave"] = theme["IcToolbarSave"];
            Current.Resources["IcToolbarSend"] = theme["IcToolbarSend"];
            Current.Resources["IcToolbarFullscreen"] = theme["IcToolbarFullscreen"];
            Current.Resources["RemoteLogo"] = theme["RemoteLogo"];
        }

        /// <summary>
        /// Called only from the constructor, before the fonts are set. InitThemes must fill the
        /// maps first, because SetTheme and SelectTheme read from them. The registry entry
        /// "DarkTheme" holds a ThemeEnum, not a bool.
        /// </summary>
        private void SetAppTheme()
        {
            //Initialize themes
            InitThemes();

            // Stays Light when ShowDarkTheme is off; the registry is then neither read nor
            // written.
            ThemeEnum initialTheme = ThemeEnum.Light;

            if(ApplicationConstants.ShowDarkTheme == true)
            {
                // TryGetValue overwrites initialTheme, so NotDefined means that nothing has been
                // stored yet.
                RegistryService.TryGetValue<ThemeEnum>("DarkTheme", out initialTheme, ThemeEnum.NotDefined); // get initial theme

                // The OS setting is copied and stored only on that first run; later, the stored
                // value wins over whatever the OS reports.
                if (initialTheme == ThemeEnum.NotDefined)
                {
                    initialTheme = Application.Current.RequestedTheme == OSAppTheme.Dark ? ThemeEnum.Dark : ThemeEnum.Light; // set to current iOS or Android theme if not defined in Registry (user still did not defined a theme)
                    
                    RegistryService.TrySetValue("DarkTheme", initialTheme); // persist on Registry
                }
            }
            
            // Both platform calls receive the same value, whether it came from the registry, the
            // OS or the default.
            IoC.Instance.Resolve<IPlatformService>().SetDarkTheme(initialTheme); // set theme to local variables                        
            IoC.Instance.Resolve<IPlatformService>().SetNativeDarkTheme(initialTheme); // set theme to ios, android; this method take some time and was performed after set dark theme in the app
        }

        /// <summary>
        /// Virtual, so a subclass can replace how the first screen is chosen. Topic subscription
        /// runs first inside a try whose empty catch lets startup go on to the landing page if any
        /// registration throws. EulaVersion and FirstSetupStatus then decide the screen.
        /// </summary>
        protected virtual void OpenLandingPage()
        {
            try
            {
                // If resolving returns null, the ?. calls below do nothing.
                var platformService = IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>();

                // Subscrever para tópicos base
                platformService?.RegisterTopics("news_app");
                // Each topic is registered separately; a throw part way through skips the
                // remaining subscriptions.
                platformService?.RegisterTopics("news_maintenance");
                platformService?.RegisterTopics("news_marketing");

                // Subscrever para tópico de idioma
                RegistryService.TryGetValue<string>("ApplicationLanguage", out string language, "en-US");
                // Example: with no stored language the default gives "lang_en-US"; a stored value
                // is used as it is.
                platformService?.RegisterTopics($"lang_{language}");

                // Subscrever para tópico de aplicação
                platformService?.RegisterTopics($"app_{ApplicationConstants.AppName}");

                // Subscrever para tópico de plataforma
                platformService?.RegisterTopics($"app_{DeviceInfo.Platform}");

                // Subscrever para tópico de dispositivo
                platformService?.RegisterTopics($"app_{DeviceInfo.Idiom}");

            }
            catch { } //If firebase is not running                                                      
            //Show landing page
            RegistryService.TryGetValue<int>("EulaVersion", out var EulaVersion, 0);
            // When the keys are absent, the defaults are EulaVersion 0 and NotStarted.
            RegistryService.TryGetValue<FirstSetupWizardStatus>("FirstSetupStatus", out var firstSetupStatus, FirstSetupWizardStatus.NotStarted);

            // Only a stored EulaVersion of exactly 1 leads past the disclaimer; 0 or any other
            // number shows DisclaimerViewModel.
            if (EulaVersion == 1)
            {                   
                // The setup wizard appears while ShowFirstSetup is on and the status is anything
                // but Completed. This branch leaves the redirect keys in place.
                if(ApplicationConstants.ShowFirstSetup == true && firstSetupStatus != FirstSetupWizardStatus.Completed)
                {
                    MasterPageViewModel.SetupViewModelFactory().Appear();
                }
                else // condition to call news modal
                {
                    bool isRedirectToNews = false;

                    // The news route is taken only when the stored value equals "news"; any other
                    // value falls through to the home page.
                    if (IoC.Instance.Resolve<IRegistryService>().TryGetValue("FirebasePageRedirect", out string redirect, null)
                        && redirect.Equals("news"))
                    {
                        isRedirectToNews = true;
                    }

                    if (isRedirectToNews)
                    {
                        string newsGuid;
                        // A missing key yields an empty string, which skips the lookup and opens
                        // only the news index.
                        IoC.Instance.Resolve<IRegistryService>().TryGetValue("FirebaseNewsGuid", out newsGuid, string.Empty);

                        NewsItem cachedNews = null;

                        if (!string.IsNullOrWhiteSpace(newsGuid))
                        {
                            var reg = IoC.Instance.Resolve<IRegistryService>();

                            var newsFeed = NewsViewModel.ParseCachedNewsFeed(reg);
                            var newsFeedBroadcast = NewsViewModel.ParseCachedNewsFeedBroadcast(reg);

                            // Union merges both cached feeds and drops items that are equal under
                            // their default equality. After ordering by PubDate, FirstOrDefault
                            // returns the earliest item with a matching Guid, or null if none
                            // matches.
                            cachedNews = (newsFeed?.Items ?? Array.Empty<NewsItem>()).Union(newsFeedBroadcast?.Items ?? Array.Empty<NewsItem>())
                                        .OrderBy(i => i.PubDate)
                                        .ToList()
                                        .FirstOrDefault(i => i.Guid == newsGuid);
                        }

                        // Abre a index de notícias
                        var newsInitialPage = IoC.Instance.Resolve<NewsViewModel>();
                        // The index opens with ShowInChildPage false, while the detail below sets
                        // it to true.
                        newsInitialPage.ShowInChildPage = false;
                        newsInitialPage.Appear();

                        // When no cached item matches, the user stays on the news index.
                        if (cachedNews != null)
                        {
                            // Abrir detalhe da notícia
                            var newsDetail = IoC.Instance.Resolve<NewsDetailViewModel>();
                            newsDetail.Item = cachedNews;
                            newsDetail.ShowInChildPage = true;
                            newsDetail.Appear();
                        }
                    }
                    else
                    {
                        // the regular initial page
                        (InitialViewModel ?? MasterPageViewModel.HomeViewModelFactory()).Appear();
                    }

                    // Both redirect keys are cleared after either the news or the home branch, so
                    // a redirect is acted on once. It survives when setup or the disclaimer is
                    // shown instead.
                    IoC.Instance.Resolve<IRegistryService>().Remove("FirebasePageRedirect");
                    IoC.Instance.Resolve<IRegistryService>().Remove("FirebaseNewsGuid");
                }
            }
            else
            {
                // Initialize new features flags
                InitNewFeatureFlags();

                // The feature flags are written only on this path, just before the disclaimer
                // appears.
                IoC.Instance.Resolve<DisclaimerViewModel>().Appear();
            }
        }

        /// <summary>
        /// Initialize the new feature flags in Registry file, if the flag is not previously defined
        /// </summary>
        private void InitNewFeatureFlags()
        {
            // Called only from the disclaimer branch of OpenLandingPage.
            RegistryService.TrySetValue("Feat_Highlight_EditLogFilterView_LongPressFeature", false);
        }

        /// <summary>
        /// Empty in this class; a subclass override runs at the point shown in the constructor.
        /// </summary>
        protected virtual void CustomInitializations()
        {            
        }

        //Event informing that a task has thrown an exception
        private void UnhandledTaskException(object sender, TaskExceptionEventArgs e)
        {
            // Wraps the task exception with isTerminating false and tags it
            // "UnhandledTaskException". The tag becomes a folder name and part of the crash file
            // name.
            CurrentDomain_UnhandledException(sender, new UnhandledExceptionEventArgs(e.Exception, false), "UnhandledTaskException");
        }

        //Task unobserved exception handler
        void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Does the same wrapping for faulted tasks whose exceptions nobody observed.
            // SetObserved is not called, so the runtime's own handling of the event stays as it
            // is.
            CurrentDomain_UnhandledException(sender, new UnhandledExceptionEventArgs(e.Exception, false), "UnobservedTaskException");
        }

        //Unhandled exception handler
        static void UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // Passes the runtime's own event args, including their isTerminating value, straight
            // through.
            CurrentDomain_UnhandledException(sender, e, "UnhandledException");
        }

        //Unhandled exception handler
        static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e, string source)
        {
            // Writes one text file per exception: the source tag, the lines of logInfos.nfo if
            // present, the event args and exception text, then the LoggerTrace contents.
            // Everything lives under the MyDocuments folder.
            string fileLogDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string logInfoFile = PathUtils.Combine(fileLogDirectory, "LogInfos", "logInfos.nfo");

            string deviceID = "";
            string[] initialLogFileContent = new string[0];

            System.Text.StringBuilder exceptionMessageBuilder = new System.Text.StringBuilder();
            exceptionMessageBuilder.AppendLine("[" + source + "]" + Environment.NewLine);

            if (File.Exists(logInfoFile))
            {
                initialLogFileContent = File.ReadAllLines(logInfoFile);
                if (initialLogFileContent.Length > 0)
                {
                    // Example: a first info line "id:abc" splits into two parts and gives "abc". A
                    // line of "id" alone or "a:b:c" gives null, which is replaced by a fresh Guid.
                    // With no file, or an empty one, deviceID stays "" in the file name.
                    var temp = initialLogFileContent[0].Split(':');
                    deviceID = temp.Length == 2 ? temp[1] : null;
                    if (string.IsNullOrEmpty(deviceID))
                    {
                        deviceID = Guid.NewGuid().ToString();
                    }

                    exceptionMessageBuilder.AppendLine(" --- Device Informations --- ");
                    // Every info line is copied verbatim into the log.
                    initialLogFileContent.ForEach(i => exceptionMessageBuilder.AppendLine(i));
                    exceptionMessageBuilder.AppendLine();
                }
            }

            // The args line gives only the type name, since UnhandledExceptionEventArgs does not
            // override ToString. The ExceptionObject line carries the message and stack trace.
            exceptionMessageBuilder.AppendLine(e?.ToString() ?? String.Empty);
            exceptionMessageBuilder.AppendLine(e?.ExceptionObject?.ToString() ?? String.Empty);

            exceptionMessageBuilder.AppendLine(LoggerTrace.ToString());

            // The version comes from the second info line and the platform from the fourth, each
            // taking the text after the last colon. Example: "version:2.4.1" gives "2.4.1"; with
            // too few lines the fallback gives "Unknown".
            string appVersion = (initialLogFileContent.Length > 1 ? initialLogFileContent[1] : "version:Unknown").Split(':').LastOrDefault();
            string platform = (initialLogFileContent.Length > 3 ? initialLogFileContent[3] : "platform:Unknown").Split(':').LastOrDefault();
            
            // Example: platform Android, version 2.4.1 and source UnobservedTaskException give
            // "Android_", the app name, "_2.4.1_UnobservedTaskException_", the device id, then a
            // local timestamp in yyyy-MM-dd-HH-mm-ss form, ending in ".txt".
            string fileName = $"{platform}_{ApplicationConstants.AppName}_{appVersion}_{source}_{deviceID}_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.txt";

            //Generate the log file
            string directory = PathUtils.Combine(fileLogDirectory, "CrashLogsQueue", source, appVersion);
            // Files are grouped as CrashLogsQueue, then source, then version. CreateDirectory also
            // creates any missing parent folders.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(PathUtils.Combine(directory, fileName), exceptionMessageBuilder.ToString());
        }
    }
}
