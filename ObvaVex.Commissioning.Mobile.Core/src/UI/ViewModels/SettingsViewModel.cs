/*
 * Backs the settings screen with two lists of rows: application settings, plus device settings
 * when a device is connected. RefreshSettings builds both lists from registry values and
 * application constants. For users whose content-manager profile qualifies, it also adds rows
 * driven by a remote user lookup, then swaps both lists in whole. Clickable rows carry an OnClick
 * handler, one of the methods below, which shows a dialog or page, writes the choice back to the
 * registry and updates the row's Value. A generation counter stops the device-time poller started
 * by a refresh once a newer refresh begins or the rows are cleared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Extensions;
using ObvaVex.Commissioning.Mobile.Welsalia;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components.Commands;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Mobile.Services.Contracts;
using ObvaVex.Targeting;
using ObvaVex.Utils;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    /// <summary>
    /// Navigable view model that exposes the two row lists, the page-selection flags and the
    /// commands that switch between them. The rows are rebuilt by RefreshSettings, on Initialize
    /// and after a language change.
    /// </summary>
    public class SettingsViewModel : BaseMobileNavigableViewModel
    {
        #region [   CLASSES AND ENUMS   ]
        /// <summary>
        /// Represents a setting item.
        /// </summary>
        public class SettingAdapter : BaseViewModel
        {
            /// <summary>
            /// Evaluated on every read of Name, so a row's label follows the language active at
            /// that moment rather than the one active when the row was built.
            /// </summary>
            private readonly Func<string> nameFunc;

            /// <summary>
            /// Optional value provider; when present it takes precedence over the stored value in
            /// the Value getter, except for hidden rows.
            /// </summary>
            private readonly Func<string> valueFunc;

            /// <summary>
            /// True if the value must be hidden (for example passwords).
            /// </summary>
            private readonly bool hideValue;

            /// <summary>
            /// Stored value, used when no provider was given and also as the source of the masked
            /// text of hidden rows.
            /// </summary>
            private string value;

            /// <summary>
            /// Backing field for the switch state; the constructors write it directly so that
            /// building a row never fires OnClick.
            /// </summary>
            private bool isSwitchToggled;

            /// <summary>
            /// The setting name.
            /// </summary>
            public string Name => nameFunc.Invoke();

            /// <summary>
            /// The setting value.
            /// </summary>
            public string Value
            {
                // Resolution order is mask first, then provider, then stored text.
                get
                {
                    // A hidden row shows one asterisk per stored character, so "abc" reads as
                    // "***" and a null value reads as an empty string; the provider is ignored in
                    // this case.
                    if (hideValue)
                        return new string('*', value?.Length ?? 0);
                    else if (valueFunc != null)
                        return valueFunc.Invoke();
                    else
                        return value;
                }
                // Writes only the stored field and raises the change notification; on a row built
                // with a value provider the getter keeps returning the provider's output.
                set => SetProperty(ref this.value, value, nameof(Value));
            }

            /// <summary>
            /// If true, is a header.
            /// </summary>
            public bool IsHeader { get; set; }

            /// <summary>
            /// If true, the arrow is shown.
            /// </summary>
            public bool ShowArrow { get; set; }

            /// <summary>
            /// If true, is a boolean.
            /// </summary>
            public bool IsBoolean { get; set; }

            /// <summary>
            /// If true, is Switch turned On.
            /// </summary>
            public bool IsSwitchToggled
            {
                // Bound two-way by the switch control in the view.
                get => isSwitchToggled;
                // A user toggle flows through this setter, which is how switch rows reach their
                // handler.
                set
                {
                    // The handler runs only when SetProperty reports a change, so assigning the
                    // current value again does not invoke OnClick.
                    if (SetProperty(ref isSwitchToggled, value, nameof(IsSwitchToggled)))
                    {
                        // Header rows and rows built without a handler have a null OnClick, so
                        // toggling them only updates the state.
                        if (OnClick != null)
                            OnClick(this);
                    }
                }
            }

            /// <summary>
            /// The click Event.
            /// </summary>
            public Action<SettingAdapter> OnClick { get; private set; }

            #region [   CROSS-INITIALIZER   ]
            /// <summary>
            /// Create a new instance with the given parameters.
            /// </summary>
            /// <param name="nameFunc">The localized name provider.</param>
            /// <param name="value">The value.</param>
            /// <param name="onClick">The click method.</param>
            /// <param name="hideValue">If true, hide value.</param>
            /// <param name="isHeader">If true, is a header.</param>
            /// <param name="showArrow">If true, the arrow is shown.</param>
            /// <param name="switchValue">The switch value; if not null, the setting is a boolean.</param>
            public SettingAdapter(Func<string> nameFunc, string value, Action<SettingAdapter> onClick, bool hideValue = false, bool isHeader = false, bool showArrow = false, bool? switchValue = null)
            {
                // Overload for rows whose value is fixed text; valueFunc stays null, so the stored
                // value is what the getter returns.
                this.nameFunc = nameFunc;
                this.value = value;
                OnClick = onClick;
                this.hideValue = hideValue;
                IsHeader = isHeader;
                ShowArrow = showArrow;
                // A non-null switchValue marks the row as a boolean switch; null means an ordinary
                // text row with the switch off.
                IsBoolean = switchValue != null;
                // Assigns the field, not the property, so no click handler fires during
                // construction.
                isSwitchToggled = switchValue?? false;
            }

            /// <summary>
            /// Create a new instance with the given parameters.
            /// </summary>
            /// <param name="nameFunc">The localized name provider.</param>
            /// <param name="value">The value provider.</param>
            /// <param name="onClick">The click method.</param>
            /// <param name="hideValue">If true, hide value.</param>
            /// <param name="isHeader">If true, is a header.</param>
            /// <param name="showArrow">If true, the arrow is shown.</param>
            /// <param name="switchValue">The switch value; if not null, the setting is a boolean.</param>
            public SettingAdapter(Func<string> nameFunc, Func<string> value, Action<SettingAdapter> onClick, bool hideValue = false, bool isHeader = false, bool showArrow = false, bool? switchValue = null)
            {
                // Overload for rows whose value text is recomputed on each read; the stored value
                // stays null, so a hidden row built this way shows an empty mask.
                this.nameFunc = nameFunc;
                // Kept separate from the stored value; Value's setter never touches it.
                this.valueFunc = value;
                OnClick = onClick;
                this.hideValue = hideValue;
                IsHeader = isHeader;
                ShowArrow = showArrow;
                IsBoolean = switchValue != null;
                isSwitchToggled = switchValue ?? false;
            }
            #endregion
        }
        #endregion

        #region [   FIELDS   ]
        /// <summary>
        /// Resolved lazily through the ConversionService property below; read it through that
        /// property, not this field.
        /// </summary>
        private ConversionService conversionService;

        /// <summary>
        /// Application rows; replaced as a whole list by RefreshSettings and cleared on dispose.
        /// </summary>
        private List<SettingAdapter> applicaSettings;

        /// <summary>
        /// Device rows; once RefreshSettings assigns it, this is the same list instance the time
        /// poller checks, so clearing it ends that loop.
        /// </summary>
        private List<SettingAdapter> deviceSettings;

        /// <summary>
        /// The localized options for the automatic packet update.
        /// </summary>
        public List<Func<string>> AutoUpdatePacketOptions;

        /// <summary>
        /// Set to true by RefreshSettings when a connected device yields any device row;
        /// RefreshSettings never sets it back to false.
        /// </summary>
        private bool areDeviceSettingsAvailable;

        /// <summary>
        /// Starts true, so the application page is the one shown first.
        /// </summary>
        private bool isApplicaSettingsSelected = true;

        /// <summary>
        /// Kept as the opposite of the application flag by the two page-switch handlers.
        /// </summary>
        private bool isDeviceSettingsSelected;

        /// <summary>
        /// Created on first read of the Test property.
        /// </summary>
        private DelegateCommand testCommand;

        /// <summary>
        /// Created on first access, like the other command fields.
        /// </summary>
        private ICommand cmdApplicaSettingsPage;

        private ICommand cmdDeviceSettingsPage;

        /// <summary>
        /// Bumped atomically at the start of each RefreshSettings; a time poller keeps running only
        /// while it still holds the latest number.
        /// </summary>
        private int refreshGeneration;
        #endregion

        #region [   PROPERTIES   ]
        /// <summary>
        /// Resolves the service from the container on first use and caches it.
        /// </summary>
        private ConversionService ConversionService => conversionService ?? (conversionService = IoC.Instance.Resolve<ConversionService>());

        /// <summary>
        /// The application settings.
        /// </summary>
        public List<SettingAdapter> ApplicaSettings
        {
            // Never returns null: an empty list is created and cached if none has been assigned.
            get => applicaSettings ?? (applicaSettings = new List<SettingAdapter>());
            // Assigning a new list raises the change notification that rebinds the view; mutating
            // the existing list does not.
            set => SetProperty(ref applicaSettings, value, nameof(ApplicaSettings));
        }

        /// <summary>
        /// The device settings.
        /// </summary>
        public List<SettingAdapter> DeviceSettings
        {
            // Same lazy empty-list rule as ApplicaSettings.
            get => deviceSettings ?? (deviceSettings = new List<SettingAdapter>());
            // RefreshSettings assigns a fresh list here rather than editing in place, so the view
            // sees a single change.
            set => SetProperty(ref deviceSettings, value, nameof(DeviceSettings));
        }

        /// <summary>
        /// Last device time read by the poller. ExecuteSetTime resets it to null after the device
        /// time has been set.
        /// </summary>
        private System.DateTime? DateTime { get; set; }

        /// <summary>
        /// The device text.
        /// </summary>
        public string DeviceText => ApplicaStrings.Device;

        /// <summary>
        /// If true, the test button is shown.
        /// </summary>
        public bool ShowTestButton => false;

        /// <summary>
        /// True if a device is connected.
        /// </summary>
        public bool IsConnected => MobileWorkspace.Current.DeviceInfo != null;

        /// <summary>
        /// True if device settings are available.
        /// </summary>
        public bool AreDeviceSettingsAvailable
        {
            // Read by the view to decide whether the device page can be offered.
            get => areDeviceSettingsAvailable;
            set => SetProperty(ref areDeviceSettingsAvailable, value, nameof(AreDeviceSettingsAvailable));
        }

        /// <summary>
        /// True if the application settings page is selected.
        /// </summary>
        public bool IsApplicaSettingsSelected
        {
            // Toggled together with IsDeviceSettingsSelected by the page-switch handlers.
            get => isApplicaSettingsSelected;
            set => SetProperty(ref isApplicaSettingsSelected, value, nameof(IsApplicaSettingsSelected));
        }

        /// <summary>
        /// True if the device settings page is selected.
        /// </summary>
        public bool IsDeviceSettingsSelected
        {
            // True only while the device page is shown.
            get => isDeviceSettingsSelected;
            set => SetProperty(ref isDeviceSettingsSelected, value, nameof(IsDeviceSettingsSelected));
        }

        /// <summary>
        /// A custom cancellation token.
        /// </summary>
        public CancellationTokenSource CustomCancellationToken { get; private set; }

        /// <summary>
        /// Action invoked to update the button color.
        /// </summary>
        public Action UpdateButtonColor { get; set; }
        #endregion

        #region [   COMMANDS   ]
        /// <summary>
        /// The test command.
        /// </summary>
        public ICommand Test => testCommand ?? (testCommand = new DelegateCommand(ExecuteTest, null));

        /// <summary>
        /// Shows the application settings page.
        /// </summary>
        public ICommand CmdApplicaSettingsPage => cmdApplicaSettingsPage ?? (cmdApplicaSettingsPage = new DelegateCommand(ShowApplicaSettingsPage, null));

        /// <summary>
        /// Shows the device settings page.
        /// </summary>
        public ICommand CmdDeviceSettingsPage => cmdDeviceSettingsPage ?? (cmdDeviceSettingsPage = new DelegateCommand(ShowDeviceSettingsPage, null));
        #endregion

        #region [   CONSTRUCTOR   ]
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public SettingsViewModel()
        {
            // The page opens on the application settings, matching the initial selection flags.
            PageTitle = ApplicaStrings.ApplicationSettings;
            // Order matters: an entry's position equals the numeric value of
            // AutoUpdatePackageStatus it stands for. Both the read in RefreshSettings and the
            // write in ExecuteAutoPacketUpdate convert between position and enum value directly.
            AutoUpdatePacketOptions = new List<Func<string>>
            {
                () => CommissioningStrings.Disabled,
                () => CommissioningStrings.EnabledOnlyOnWiFi,
                () => CommissioningStrings.Enabled
            };
        }
        #endregion

        #region [   METHODS   ]
        /// <inheritdoc/>
        public override void Initialize()
        {
            // Runs the refresh on a pool thread and does not wait for it, so Initialize returns
            // before the lists are filled.
            Task.Run(async () =>
            {
                // Exceptions not caught inside RefreshSettings end this task without reaching the
                // caller.
                await RefreshSettings();
            });
        }

        /// <inheritdoc/>
        protected override void OnDispose()
        {
            // Clearing the lists empties the same instances the time poller checks with Contains,
            // which makes that loop exit on its next pass.
            base.OnDispose();
            ApplicaSettings.Clear();
            DeviceSettings.Clear();
        }

        //***********************************************************************************
        /// <summary>
        /// Refreshes the settings lists.
        /// </summary>
        private async Task RefreshSettings()
        {
            // Each refresh takes a new generation number. The poller started below compares
            // against it and stops once any later refresh has begun.
            int generation = Interlocked.Increment(ref refreshGeneration);
            // Rows are collected in a local list and published in one assignment at the end, so
            // the view never shows a half-built list.
            List<SettingAdapter> tmpAppSettings = new List<SettingAdapter>();

            #region [   WELSALIA/CONTENT PART   ]
            // A missing tenant or user leaves the variable null, which the auth row below treats
            // as not signed in.
            RegistryService.TryGetValue("ContentTenant", out string tenant);
            RegistryService.TryGetValue("ContentUser", out string user);
            RegistryService.TryGetValue("ContentPassword", out string pwd);

            // Section header row: no click handler and the header flag set.
            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.ContentManager, string.Empty, null, false, true));
            // Shows "tenant (user)", for example "t1 (u1)", only when both values exist; otherwise
            // the row value is empty.
            string authValue = tenant == null || user == null ? string.Empty : $"{tenant} ({user})";
            // Position matters: a conditional environment row is inserted at index 2, directly
            // after this row.
            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.WelsaliaAuth, authValue, ExecuteShowWelsalia, false, false, true));
            #endregion

            #region [   APPEARANCE PART   ]

            // Header for the appearance section.
            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.Appearance, string.Empty, null, false, true));
            var languageService = IoC.Instance.Resolve<LanguageService>();
            // The starting language key is the default UI culture name if the language service
            // manages it, otherwise "en-US". That key is the default for the registry read below.
            string currentLanguageKey = languageService.ManagedLanguagesKeys.Contains(System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.Name) ? System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.Name : "en-US";
            // A stored language overrides the culture-based default.
            RegistryService.TryGetValue("ApplicationLanguage", out string languageKey, currentLanguageKey);
            // Keys and display values are parallel lists, so this index also selects the display
            // name shown in the row.
            int currentLanguageIndex = languageService.ManagedLanguagesKeys.IndexOf(languageKey);
            // An unknown stored key falls back to the "en-US" position.
            if (currentLanguageIndex < 0)
                currentLanguageIndex = languageService.ManagedLanguagesKeys.IndexOf("en-US");

            // If even "en-US" is not managed, the index stays negative and the language row is
            // omitted.
            if (currentLanguageIndex >= 0)
                tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.Language, languageService.ManagedLanguagesValues[currentLanguageIndex], ExecuteSelectLanguage));


            // The dark theme switch appears only when the constant allows it. Its state is true
            // only when the stored theme is Dark.
            if (ApplicationConstants.ShowDarkTheme)
            {
                // With nothing stored, the enum's default value is used, which turns the switch
                // off unless that default is Dark.
                RegistryService.TryGetValue("DarkTheme", out ThemeEnum themeEnum, default(ThemeEnum));
                tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.DarkTheme, string.Empty, ExecuteSetTheme, false, false, false, themeEnum == ThemeEnum.Dark));
            }

            #endregion

            #region [   GENERAL PART   ]

            // Header for the general section.
            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.General, string.Empty, null, false, true));

            // The log management row is offered only when BLE or WiFi support is enabled.
            if (ApplicationConstants.BleSupport || ApplicationConstants.WifiSupport)
            {
                tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.LogFeatureManagement, ApplicaStrings.LogFeatureManageSettings, ExecuteShowLogSettings, false, false, true));
            }

            // App and maintenance news default to enabled when nothing is stored.
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyApps"), out bool notificationValue, true);
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMaintenance"), out bool notificationValueMaintenance, true);

            // Marketing starts false and is read from the registry only when marketing is shown,
            // so a stored value is ignored otherwise.
            bool marketingValue = false;
            if (ApplicationConstants.ShowMarketing)
                RegistryService.TryGetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMarketing"), out marketingValue, false);

            // Builds the row summary. For example, apps on with maintenance and marketing off
            // gives just the apps label, and all off gives the None label.
            List<string> listNotification = new List<string>();
            if (notificationValue || notificationValueMaintenance || marketingValue)
            {
                if (notificationValue)
                {
                    listNotification.Add(ApplicaStrings.NotificationKeyApps);
                }

                if (notificationValueMaintenance)
                    listNotification.Add(ApplicaStrings.NotificationKeyMaintenance);

                if (marketingValue)
                    listNotification.Add(ApplicaStrings.NotificationKeyMarketing);
            }
            else
                listNotification.Add(ApplicaStrings.None);




            // The same summary is rebuilt by EnableNewsNotifications after the user edits the
            // choices.
            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.NotificationSettingsTitle, string.Join(", ", listNotification), EnableNewsNotifications));


            if (ApplicationConstants.BleSupport)
            {
                // An empty string default keeps the masked value at zero asterisks when no
                // password is stored.
                RegistryService.TryGetValue("BLEChannelPassword", out string blePassword, string.Empty);
                // The fourth argument hides the value, so the row shows asterisks, one per
                // character of the stored password.
                tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.BLEPassword, blePassword, ExecuteSelectBlePassword, true));
            }

            if (ApplicationConstants.EnableAutoUpdatePackage)
            {
                // The stored enum's numeric value is used as an index into
                // AutoUpdatePacketOptions, so a value of 1 shows the second option's text.
                RegistryService.TryGetValue("AutoPacketUpdate", out AutoUpdatePackageStatus apuEnabled, ApplicationConstants.AutoUpdatePackageDefaultValue);
                tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.AutoPacketUpdate, GetLocalizedStringFromIndex(AutoUpdatePacketOptions, Convert.ToInt32(apuEnabled)), ExecuteAutoPacketUpdate));
            }

            if (ApplicationConstants.EnableAutoConnect)
            {
                // Auto-connect defaults to off when nothing is stored.
                RegistryService.TryGetValue("AutoConnectStatus", out bool autoConnectStatus, false);
                // Boolean row: the subtitle is fixed text and the switch handler persists the
                // state.
                tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.AutoConnect, ApplicaStrings.AutoConnectSubtitle, ExecuteAutoConnect, false, false, false, autoConnectStatus));
            }

            // Backup always appears, as the last row of the general section before any developer
            // rows.
            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.BackupSettingTitle, ApplicaStrings.BackupSettingDescription, ExecuteShowBackupSettings, false, false, true));
            #endregion


            LoadingOperation operation = new LoadingOperation(ApplicaStrings.PleaseWait, ApplicaStrings.Loading, 0, -1);
            // The remote part runs as an operation of the loading service. The rest of the refresh
            // continues only after this delegate completes.
            await LoadingService.ExecuteOperationAsync(operation, async () =>
            {
                // Remote rows are looked up only when the platform reports connectivity and a
                // token is available; otherwise the list keeps only the local rows.
                if (await PlatformService.IsConnectedAsync(5000))
                {
                    var token = await MobileWorkspace.Current.GetToken();
                    if (token != null)
                    {
                        try
                        {
                            // Queries the user with the tenant and user read earlier; the using
                            // block disposes the response when done.
                            using (var response = await WelsaliaAPI.GetUser(token, tenant, user))
                            {
                                // Any status other than OK leaves the list unchanged.
                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    var userResponse = JsonConvert.DeserializeObject<UserResponse>(await response.Content.ReadAsStringAsync());

                                    // Looks for a profile key equal to "contentmanager", ignoring
                                    // case, and checks whether any of its roles contains
                                    // "approver" or "developer" in lower case.
                                    if (userResponse.Profiles.FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value.Any(p => p.ToLower().Contains("approver") || p.ToLower().Contains("developer")))
                                    {
                                        // Environment defaults to "PROD" when nothing is stored.
                                        RegistryService.TryGetValue("ContentEnvironment", out string environment, "PROD");
                                        // Inserted at index 2, after the content header and the
                                        // auth row, so it stays inside the content section.
                                        tmpAppSettings.Insert(2, new SettingAdapter(() => ApplicaStrings.WelsaliaEnvironment, environment, ExecuteSelectEnvironment));
                                    }

                                    // The developer section is appended after everything else, so
                                    // it is always the last section of the list.
                                    if (userResponse.Profiles.FirstOrDefault(p => p.Key.Equals("contentmanager", StringComparison.InvariantCultureIgnoreCase)).Value.Any(p => p.ToLower().Contains("developer")))
                                    {
                                        tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.Developer, string.Empty, null, false, true));
                                        // The switch state mirrors the platform's current verbose
                                        // debug flag.
                                        tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.DiagnosticMode, string.Empty, ExecuteVerboseDebug, false, false, false, PlatformService.IsVerboseDebugEnabled));
                                        tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.SyncPackets, string.Empty, ExecuteShowSyncPacketsSettings, false, false, true));
                                        // The developer info and test notification rows appear
                                        // only when the lower-cased tenant ends with the sandbox
                                        // suffix.
                                        if (tenant.ToLower().EndsWith("sandbox.tenant.example"))
                                        {
                                            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.DeveloperInfo, string.Empty, ExecuteShowSettingsInfo, false, false, true));
                                            // Starts switched off regardless of any earlier
                                            // subscription.
                                            tmpAppSettings.Add(new SettingAdapter(() => ApplicaStrings.EnableTestNotifications, string.Empty, ExecuteSubscribeTestNotification, false, false, false, false));
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            });

            // Device rows are built only for a connected device; otherwise an empty list replaces
            // any previous rows.
            List<SettingAdapter> tmpDeviceSettings = new List<SettingAdapter>();
            if (IsConnected)
            {
                // The time row is offered only when the active profile allows setting the time.
                if (MobileWorkspace.Current.CanSetTime(MobileWorkspace.Current.ActiveProfile))
                {
                    SettingAdapter setTimeAdapter = new SettingAdapter(() => ApplicaStrings.SetTime, string.Empty, ExecuteSetTime);
                    tmpDeviceSettings.Add(setTimeAdapter);
                    // Background poller that reads the device time and writes it to the row every
                    // 250 milliseconds.
                    Task.Run(async () =>
                    {
                        // Keeps running while this refresh is still the latest one and the row is
                        // in either the local list or the published DeviceSettings. Clearing the
                        // lists on dispose or a newer refresh ends it.
                        while (setTimeAdapter != null && generation == Volatile.Read(ref refreshGeneration) && ((tmpDeviceSettings?.Contains(setTimeAdapter) ?? false) || (DeviceSettings?.Contains(setTimeAdapter) ?? false)))
                        {
                            // Assigns the DateTime property, not the type; a null result leaves
                            // the row value null.
                            DateTime = await MobileWorkspace.Current.CanGetTimeAsync();
                            setTimeAdapter.Value = DateTime?.ToString(DateUtils.DateTimeFormat);
                            this.DateTime = DateTime?.AddSeconds(0.25);

                            await Task.Delay(250);
                        }
                    });
                }
                if (MobileWorkspace.Current.CanChangeUoM(MobileWorkspace.Current.ActiveProfile))
                {
                    string conversionZone;
                    RegistryService.TryGetValue("ContentUoM", out conversionZone);
                    // Finds the stored zone among the available zone ids; any index below 1,
                    // including -1 when not found, becomes 1. For example, a stored id at index 3
                    // gives 3, and a missing one gives 1.
                    int uom = Math.Max(ConversionService.AvailableZones.Select(z => z.Id).ToList().IndexOf(conversionZone), 1);
                    tmpDeviceSettings.Add(new SettingAdapter(() => ApplicaStrings.UoM, MobileWorkspace.Current.GetLocalizedStringForZone(ConversionService.AvailableZones[uom].Id), ExecuteSelectUoM));
                }
                // A null zone collection compares as not greater than 0, so the row is skipped.
                if (ISAIConversionService.AvailableZones?.Count() > 0)
                {
                    // The stored value is a zone position saved per product, matching what
                    // ExecuteSelectISAIUoM writes.
                    RegistryService.TryGetValue(RegistryKeys.GetProductKey("ISAIUoM", MobileWorkspace.Current.Paths.ProductId), out long savedUoM, 0);
                    // A saved position outside the current zone count falls back to 0.
                    int uom = savedUoM >= 0 && savedUoM < ISAIConversionService.AvailableZones.Count() ? (int)savedUoM : 0;
                    tmpDeviceSettings.Add(new SettingAdapter(() => ApplicaStrings.UoM, (ISAIConversionService.GetLocalizedString(ISAIConversionService.AvailableZones.ElementAt(uom))), ExecuteSelectISAIUoM));
                }
                if (ApplicationSettings.EnableFirmwareUpdate)
                    tmpDeviceSettings.Add(new SettingAdapter(() => ApplicaStrings.UpdateFirmware, string.Empty, ExecuteUploadFirmware));

                // Only turns availability on; an empty list leaves the previous flag value as it
                // was.
                if (tmpDeviceSettings.Count > 0)
                    AreDeviceSettingsAvailable = true;
            }

            // Publishing both lists raises their change notifications; the poller above now finds
            // its row through DeviceSettings.
            ApplicaSettings = tmpAppSettings;
            DeviceSettings = tmpDeviceSettings;
        }

        /// <summary>
        /// Change settings.
        /// </summary>
        private void ShowApplicaSettingsPage()
        {
            // Resets the title, which the device page replaces.
            PageTitle = ApplicaStrings.ApplicationSettings;
            IsApplicaSettingsSelected = true;
            IsDeviceSettingsSelected = false;
        }

        /// <summary>
        /// Change settings.
        /// </summary>
        private void ShowDeviceSettingsPage()
        {
            // The two flags are always set in opposite states.
            PageTitle = ApplicaStrings.DeviceSettings;
            IsApplicaSettingsSelected = false;
            IsDeviceSettingsSelected = true;
        }

        /// <summary>
        /// Executes Firmware upload.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteUploadFirmware(SettingAdapter settingAdapter)
        {
            // Opens the firmware upload page; the row argument is not used.
            IoC.Instance.Resolve<UploadFirmwareViewModel>().Appear();
        }

        /// <summary>
        /// Executes Content environment selection.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSelectEnvironment(SettingAdapter settingAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                // Offers only "PROD" and "TEST". When the dialog returns a selection, the first
                // item is shown and persisted.
                string[] result = DialogService.SelectInput(new DialogInputSettings<string>(ApplicaStrings.Environment, null, new string[] { "PROD", "TEST" }));
                if (result != null && result.Length > 0)
                {
                    settingAdapter.Value = result[0];
                    RegistryService.TrySetValue("ContentEnvironment", result[0]);
                }
            }, nameof(ExecuteSelectEnvironment));
        }

        /// <summary>
        /// Executes diagnostic mode switch.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteVerboseDebug(SettingAdapter settingAdapter)
        {
            // Switch rows call this after the toggle, so the state is already the new one.
            PlatformService.IsVerboseDebugEnabled = settingAdapter.IsSwitchToggled;
        }

        /// <summary>
        /// Executes UoM selection.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSelectUoM(SettingAdapter settingAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                // Zone id "NO" is excluded from the choices, although RefreshSettings can still
                // display the zone at index 1.
                var values = ConversionService.AvailableZones.Where(cz => cz.Id != "NO").ToArray();
                ConversionZone[] result = DialogService.SelectInput(new DialogInputSettings<ConversionZone>(ApplicaStrings.UoM, null, values, z => MobileWorkspace.Current.GetLocalizedStringForZone(z.Id)));
                if (result != null && result.Length > 0)
                {
                    settingAdapter.Value = MobileWorkspace.Current.GetLocalizedStringForZone(result[0].Id);
                    // The registry holds the zone id, which RefreshSettings maps back to a
                    // position.
                    RegistryService.TrySetValue("ContentUoM", result[0].Id);
                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        // Looks the selected zone up in AvailableZones and activates it on the UI
                        // thread, then notifies the workspace so dependent views update.
                        ConversionService.ConversionZone = ConversionService.AvailableZones[ConversionService.AvailableZones.IndexOf(result[0])];
                        MobileWorkspace.Current.Workspace.OnConversionZoneChanged();
                    });
                }
            }, nameof(ExecuteSelectUoM));
        }

        /// <summary>
        /// Executes ISAI UoM selection.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSelectISAIUoM(SettingAdapter settingAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                var values = ISAIConversionService.AvailableZones;
                // Only a single selection is accepted; any other count leaves everything
                // unchanged.
                ISAI_UoMZoneIndexT?[] result = DialogService.SelectInput(new DialogInputSettings<ISAI_UoMZoneIndexT?>(ApplicaStrings.UoM, null, values, z => ISAIConversionService.GetLocalizedString(z)));
                if (result != null && result.Length == 1)
                {
                    settingAdapter.Value = ISAIConversionService.GetLocalizedString(result[0]);
                    // Persists the position as a long under the per-product key, the same form
                    // RefreshSettings reads back.
                    RegistryService.TrySetValue(RegistryKeys.GetProductKey("ISAIUoM", MobileWorkspace.Current.Paths.ProductId), (long)values.IndexOf(result[0]));
                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        // The zone is taken from the same position in AvailableZones and activated
                        // on the UI thread before the workspace is notified.
                        ISAIConversionService.ConversionZone = ISAIConversionService.AvailableZones.ElementAt(values.IndexOf(result[0]));
                        MobileWorkspace.Current.Workspace.OnConversionZoneChanged();
                    });
                }
            }, nameof(ExecuteSelectISAIUoM));
        }

        /// <summary>
        /// Executes Language selection.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSelectLanguage(SettingAdapter settingAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                // A missing stored key is searched as an empty string, which fails and falls to
                // index 0.
                RegistryService.TryGetValue("ApplicationLanguage", out string selectedlanguage);

                var languageService = IoC.Instance.Resolve<LanguageService>();
                int currentLanguageIndex = languageService.ManagedLanguagesKeys.IndexOf(selectedlanguage ?? "");
                if (currentLanguageIndex < 0)
                {
                    // Here an unknown key falls back to the first managed language, whereas
                    // RefreshSettings falls back to "en-US".
                    currentLanguageIndex = 0;
                }

                // The current language's display name is passed to the dialog as its last
                // argument.
                string title = languageService.ManagedLanguagesValues[currentLanguageIndex];

                string[] result = DialogService.SelectInput(new DialogInputSettings<string>(ApplicaStrings.Language, null, languageService.ManagedLanguagesValues, null, null, false, title));
                // Acts only on exactly one non-blank choice that differs from the row's current
                // text, so reselecting the same language does nothing.
                if (result != null && result.Length == 1 && !string.IsNullOrWhiteSpace(result[0]) && settingAdapter.Value != result[0])
                {
                    settingAdapter.Value = result[0];
                    SetLanguageInternal(result[0], languageService);
                }
            }, nameof(ExecuteSelectLanguage));
        }

        /// <summary>
        /// Sets the application language.
        /// </summary>
        /// <param name="language">The localized language name.</param>
        /// <param name="languageService">The language service.</param>
        public void SetLanguageInternal(string language, LanguageService languageService)
        {
                // Runs entirely on the UI thread. The caller passes a display name, which is
                // mapped back to its key through the parallel value and key lists.
                DispatcherService.ExecuteOnUiThreadAsync(() =>
                {
                    int lanIndex = languageService.ManagedLanguagesValues.IndexOf(language);
                    // A name not found gives index -1, which makes this indexer throw.
                    string selectedLanguage = languageService.ManagedLanguagesKeys[lanIndex];
                    languageService.SetLanguage(selectedLanguage);

                    // The old key must be read before the new one is stored so the old topic can
                    // be dropped, for example "lang_en-US".
                    RegistryService.TryGetValue("ApplicationLanguage", out string languageOld, "en-US"); ;
                    // Removes the old language topic, then the new one is stored and its topic
                    // added; a missing messaging manager skips both calls.
                    IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics(new List<string> { "lang_" + languageOld }.ToArray());

                    RegistryService.TrySetValue("ApplicationLanguage", selectedLanguage);

                    IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics(new List<string> { "lang_" + selectedLanguage }.ToArray());

                    var workspace = MobileWorkspace.Current;
                    if (workspace?.Workspace != null)
                    {
                        // Matches the workspace language by the upper-cased two-letter code of the
                        // UI culture as it stands after SetLanguage, for example "DE" for "de-DE",
                        // falling back to the first workspace language.
                        workspace.ActiveLanguage = workspace.Workspace.GetLanguage(System.Globalization.CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant()) ?? workspace.Workspace.Languages.FirstOrDefault();

                    }

                    if (ApplicationConstants.SettingsView_ShowRestartAppToChangeLanguage)
                    {
                        //Executed in Task to not lock the UI when changing language
                        Task.Run(() =>
                        {
                            DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.ChangeLanguageAppRestartMessage, DialogMessageType.Information));
                        });
                    }

                    // Resets the title so it is reloaded in the new language.
                    PageTitle = ApplicaStrings.ApplicationSettings;

                    // Names re-evaluate on read, but row values were captured as text at build
                    // time. This refresh re-localizes headers, bindings and the menu, and the
                    // rebuild below refreshes the values.
                    RefreshAllPublicProperties();
                    MasterPageViewModel?.SetMasterPageItems();

                    // Rebuilds both lists off the UI thread, which also starts a new generation
                    // and retires the old time poller.
                    Task.Run(async () =>
                    {
                        //Used to update Device settings voci in UI
                        await RefreshSettings();
                    });
                });
        }

        /// <summary>
        /// Executes BLE password editing.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSelectBlePassword(SettingAdapter settingAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                // A null result means the dialog was dismissed; any other string, including an
                // empty one, is applied.
                string result = DialogService.RequestInput(new DialogInputSettings(ApplicaStrings.BLEPassword, null, DialogInputType.Password, ApplicaStrings.Password));
                if (result != null)
                {
                    // The row updates at once; the registry write happens afterwards on the UI
                    // thread.
                    settingAdapter.Value = result;
                    DispatcherService.ExecuteOnUiThread(() =>
                    {
                        RegistryService.TryGetValue("BLEChannelPassword", out string oldPassword, string.Empty);

                        // Writes only when the value actually changes; a blank result removes the
                        // key instead of storing an empty password.
                        if (oldPassword != result)
                        {
                            if (string.IsNullOrWhiteSpace(result))
                            {
                                RegistryService.Remove("BLEChannelPassword");
                            }
                            else
                            {
                                RegistryService.TrySetValue("BLEChannelPassword", result);
                            }
                        }
                    });
                }
            }, nameof(ExecuteSelectBlePassword));
        }

        /// <summary>
        /// Executes EnableNewsNotifications.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private async void EnableNewsNotifications(SettingAdapter settingAdapter)
        {
            // Reloads the current choices from the registry rather than parsing the row text,
            // using the same defaults as RefreshSettings.
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyApps"), out bool notificationValue, true);
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMaintenance"), out bool notificationValueMaintenance, true);
            bool marketingValue = false;
            if (ApplicationConstants.ShowMarketing)
                RegistryService.TryGetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMarketing"), out marketingValue, false);

            // The dictionary is keyed by localized labels, and the popup's result is read back
            // with the same labels, so both must come from the same language.
            Dictionary<string, bool> notificationsValue = new Dictionary<string, bool>
            {
                { ApplicaStrings.NotificationKeyApps, notificationValue },
                { ApplicaStrings.NotificationKeyMaintenance, notificationValueMaintenance }
            };

            // The marketing checkbox exists only when marketing is shown.
            if (ApplicationConstants.ShowMarketing)
                notificationsValue.Add(ApplicaStrings.NotificationKeyMarketing, marketingValue);

            Dictionary<string, bool> resultNotificationValue = await IoC.Instance.Resolve<IPopupService>().RequestMultipleCheckbox(ApplicaStrings.NotificationSettingsSubtitle, ApplicaStrings.NotificationSettingsTitle, notificationsValue);

            // A null or empty result is treated as cancel: nothing is stored and no topic changes.
            if (resultNotificationValue != null && resultNotificationValue.Count > 0)
            {
                // For each choice the value is stored, then the matching news topic is registered
                // when on and unregistered when off.
                notificationValue = resultNotificationValue[ApplicaStrings.NotificationKeyApps];
                RegistryService.TrySetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyApps"), resultNotificationValue[ApplicaStrings.NotificationKeyApps]);

                if (notificationValue)
                    IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics(new List<string> { "news_app" }.ToArray());
                else
                    IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics(new List<string> { "news_app" }.ToArray());

                notificationValueMaintenance = resultNotificationValue[ApplicaStrings.NotificationKeyMaintenance];
                RegistryService.TrySetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMaintenance"), resultNotificationValue[ApplicaStrings.NotificationKeyMaintenance]);

                if (notificationValueMaintenance)
                    IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics(new List<string> { "news_maintenance" }.ToArray());
                else
                    IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics(new List<string> { "news_maintenance" }.ToArray());

                // The marketing lookup runs only in this branch, because the dictionary has no
                // marketing key otherwise.
                if (ApplicationConstants.ShowMarketing)
                {
                    marketingValue = resultNotificationValue[ApplicaStrings.NotificationKeyMarketing];
                    RegistryService.TrySetValue(RegistryKeys.GetProductKey("NewsFeed", "NotificationKeyMarketing"), resultNotificationValue[ApplicaStrings.NotificationKeyMarketing]);

                    if (marketingValue)
                        IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics(new List<string> { "news_marketing" }.ToArray());
                    else
                        IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics(new List<string> { "news_marketing" }.ToArray());
                }

                // Rebuilds the summary with the same rules as RefreshSettings, so the row text
                // matches what a fresh refresh would show.
                List<string> listNotification = new List<string>();
                if (notificationValue || notificationValueMaintenance || marketingValue)
                {
                    if (notificationValue)
                    {
                        listNotification.Add(ApplicaStrings.NotificationKeyApps);
                    }

                    if (notificationValueMaintenance)
                        listNotification.Add(ApplicaStrings.NotificationKeyMaintenance);

                    if (marketingValue)
                        listNotification.Add(ApplicaStrings.NotificationKeyMarketing);
                }
                else
                    listNotification.Add(ApplicaStrings.None);


                settingAdapter.Value = string.Join(", ", listNotification);
            }
        }

        /// <summary>
        /// Executes Switch Auto Connect to last device.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteAutoConnect(SettingAdapter settingAdapter)
        {
            // Persists the switch state that was already applied to the row.
            RegistryService.TrySetValue("AutoConnectStatus", settingAdapter.IsSwitchToggled);
        }

        /// <summary>
        /// Executes Parameter Digits Selection.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteParameterDigits(SettingAdapter settingAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                List<string> digitsNumber = new List<string>();
                for(int i = 1; i <= 4; i++)
                {
                    digitsNumber.Add(i.ToString());
                }

                string[] result = DialogService.SelectInput(new DialogInputSettings<string>(ApplicaStrings.ParameterDigitsSubtitle, ApplicaStrings.ParameterDigitsTitle, digitsNumber));
                if (result != null)
                {
                    settingAdapter.Value = result[0];
                    RegistryService.TrySetValue("ParametersListMaxDigits", int.TryParse(result[0], out int digits)?digits:1);
                }
            }, nameof(ExecuteParameterDigits));
        }

        /// <summary>
        /// Executes download new packets automatically manager.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteAutoPacketUpdate(SettingAdapter settingAdapter)
        {
            TaskUtils.DoAction(() =>
            {
                // The choices are listed in the same order as AutoUpdatePacketOptions, which the
                // index lookup below relies on.
                var result = DialogService.SelectInput(new DialogInputSettings<string>(string.Empty, ApplicaStrings.AutoPacketUpdate,
                    new List<string> { CommissioningStrings.Disabled, CommissioningStrings.EnabledOnlyOnWiFi, CommissioningStrings.Enabled }));
                if (result != null)
                {
                    settingAdapter.Value = result[0];
                    // The reverse of the mapping in RefreshSettings: the chosen text's position in
                    // AutoUpdatePacketOptions, matched in the current language, is cast to the
                    // enum.
                    RegistryService.TrySetValue("AutoPacketUpdate", (AutoUpdatePackageStatus)GetIndexFromLocalizedString(AutoUpdatePacketOptions, result[0]));
                }
            }, nameof(ExecuteAutoPacketUpdate));
        }

        /// <summary>
        /// Executes Set Datetime into device.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSetTime(SettingAdapter settingAdapter)
        {
            //Executed in Task to not lock the UI
            Task.Run(async () =>
            {
                // Waits for the device time to be set, then resets DateTime; the poller's next
                // read replaces it.
                await IoC.Instance.Resolve<SetTimeViewModel>()?.SetTime(true);
                DateTime = null;
            });
        }

        /// <summary>
        /// Executes Welsalia UI.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteShowWelsalia(SettingAdapter settingAdapter = null)
        {
            // The default parameter lets this be called without a row.
            IoC.Instance.Resolve<WelsaliaViewModel>().Appear();
        }

        /// <summary>
        /// Executes Log Settings Management UI.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteShowLogSettings(SettingAdapter settingAdapter)
        {
            var logSettings = IoC.Instance.Resolve<LogSettingsViewModel>();
            // The page title is set before the page appears.
            logSettings.PageTitle = ApplicaStrings.LogFeatureManagement;
            logSettings.Appear();
        }

        /// <summary>
        /// Executes developer info
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteShowSettingsInfo(SettingAdapter settingAdapter)
        {
            DeveloperInfoViewModel developerInfo = IoC.Instance.Resolve<DeveloperInfoViewModel>();
            // Title set before appearing, as for the other pages opened from here.
            developerInfo.PageTitle = ApplicaStrings.DeveloperInfo;
            developerInfo.Appear();
        }
        
        /// <summary>
        /// Executes expected topic subscribes.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSubscribeTestNotification(SettingAdapter settingAdapter)
        {
            // A missing messaging manager turns both branches into no-ops.
            DefaultFirebaseCloudMessagingManager context = IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>();

            // The switch state decides between subscribing to and unsubscribing from the test
            // topic.
            if (settingAdapter.IsSwitchToggled)
                context?.RegisterTopics(new List<string>() { "dev_notificationTest" }.ToArray());
            else
                context?.UnregisterTopics(new List<string>() { "dev_notificationTest" }.ToArray());
        }

        /// <summary>
        /// Executes Sync Packets UI.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteShowSyncPacketsSettings(SettingAdapter settingAdapter)
        {
            var syncPackets = IoC.Instance.Resolve<SyncPacketsViewModel>();
            // Same open pattern as the other pages: resolve, set the title, appear.
            syncPackets.PageTitle = ApplicaStrings.SyncPackets;
            syncPackets.Appear();
        }

        /// <summary>
        /// Executes Backup settings UI.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteShowBackupSettings(SettingAdapter settingAdapter)
        {
            var backupSettings = IoC.Instance.Resolve<BackupViewModel>();
            backupSettings.PageTitle = ApplicaStrings.BackupSettingTitle;
            // Passes this instance to the backup page so it can call back into it.
            backupSettings.SettingsViewModel = this;
            backupSettings.Appear();
        }

        /// <summary>
        /// Gets the localized string by index of the given value.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="index">The index of the list.</param>
        /// <returns>The localized string.</returns>
        private string GetLocalizedStringFromIndex(List<Func<string>> list, int index)
        {
            // Invokes the provider at the position, so the text is in the current language. An
            // index outside the list throws; for AutoUpdatePacketOptions the valid range is 0 to
            // 2.
            return list[index]();
        }

        /// <summary>
        /// Gets the index of the list from the value.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="value">The string value.</param>
        /// <returns>The list index, or -1 if the value is not in the list.</returns>
        private int GetIndexFromLocalizedString(List<Func<string>> list, string value)
        {
            // Calls each provider and compares with the given text, so a match works only against
            // text in the language active when this runs.
            return list.IndexOf(x => x() == value);
        }

        /// <summary>
        /// Executes switch theme.
        /// </summary>
        /// <param name="settingAdapter">The adapter.</param>
        private void ExecuteSetTheme(SettingAdapter settingAdapter)
        {
            // Switch on means Dark and off means Light; the row state is already updated when this
            // runs.
            ThemeEnum themeEnum = settingAdapter.IsSwitchToggled ? ThemeEnum.Dark : ThemeEnum.Light;

            // Applies the theme to both the app and the native platform, then persists it and lets
            // the view recolor its buttons.
            PlatformService.SetDarkTheme(themeEnum);
            PlatformService.SetNativeDarkTheme(themeEnum);

            RegistryService.TrySetValue("DarkTheme", themeEnum);
            UpdateButtonColor?.Invoke();

            // On iOS only, the connection page and then the settings page are shown again through
            // the master page factories.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
            {
                TaskUtils.DoAction(() =>
                {
                    MasterPageViewModel.ConnectionViewModelFactory().Appear();
                    MasterPageViewModel.SettingsPageViewModelFactory().Appear();
                }, nameof(ExecuteSetTheme));
            }
        }

        /// <summary>
        /// Test method with multiple functions useful during SPRINT demo to change FCM topics.
        /// </summary>
        private async void ExecuteTest()
        {
            // Asks for an operation, then for a topic; a cancelled or empty operation choice ends
            // it before the topic prompt.
            await Task.Run(async () =>
            {
                var result = await IoC.Instance.Resolve<IPopupService>().SelectInput(new DialogInputSettings<string>("", "Operation", new string[] { "SUBSCRIBE", "UNSUBSCRIBE" }));
                if (result == null || result.Length == 0)
                {
                    return;
                }

                string topic = await IoC.Instance.Resolve<IPopupService>().RequestInput(new DialogInputSettings("", "Topic", DialogInputType.Default, ""));

                // The topic is subscribed or unsubscribed according to the chosen operation; any
                // other value does nothing.
                switch (result[0])
                {
                    case "SUBSCRIBE":
                        IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.RegisterTopics(new List<string> { topic }.ToArray());
                        break;

                    case "UNSUBSCRIBE":
                        IoC.Instance.Resolve<DefaultFirebaseCloudMessagingManager>()?.UnregisterTopics(new List<string> { topic }.ToArray());
                        break;

                    default:
                        break;
                }
            });
        }
        #endregion
    }
}
