/*
 * Holds the app's settings as process-wide static members that other code assigns and reads.
 * Required strings such as the app name, store ID, cloud client, redirect and portal addresses
 * throw NullReferenceException while unset, so a missed assignment fails at its first read; the
 * others fall back to a fixed default or to an empty string. Only the default tenant is kept in
 * two places: its setter writes the static field and a registry service, and its getter tries the
 * field before the registry. Feature switches are public mutable fields, so any code may change
 * them and every later reader sees the change.
 */
using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using static ObvaVex.Commissioning.Mobile.Resources.ApplicaStrings;

namespace ObvaVex.Commissioning.Mobile
{
    /// <summary>
    /// Collection of constants of the app, to customize the behaviour and appearance of the app
    /// without touching any graphic or code piece.
    /// </summary>
    public static class ApplicationConstants
    {
        #region App Branding
        /// <summary>
        /// Null means "not configured"; the getter below turns that state into an exception instead
        /// of handing null to callers.
        /// </summary>
        private static string _appName;
        /// <summary>
        /// Must be assigned before it is read: an unset value throws NullReferenceException at the
        /// read itself, not later where the null would have been used.
        /// </summary>
        public static string AppName
        {
            // The throw expression fires for any null, so an explicit assignment of null also
            // makes later reads throw.
            get => _appName
                ?? throw new NullReferenceException();
            // There is no validation here, so a null value only shows up when the property is next
            // read.
            set => _appName = value;
        }

        private static string _iosAppStoreId;
        /// <summary>
        /// Follows the AppName rule: reads throw until a non-null ID has been assigned.
        /// </summary>
        public static string IOSAppStoreId
        {
            get => _iosAppStoreId
                ?? throw new NullReferenceException();
            set => _iosAppStoreId = value;
        }

        /// <summary>
        /// The screen orientation to be locked on.
        /// </summary>
        public static ScreenOrientationRequest Orientation = ScreenOrientationRequest.Portrait;

        /// <summary>
        /// Whether the dark theme is set at first start.
        /// </summary>
        public static bool ShowDarkTheme = false;

        /// <summary>
        /// Whether to show the greeting screen on first start-up.
        /// </summary>
        public static bool ShowFirstSetup = false;

        /// <summary>
        /// A list of EULA entries to be shown on setup.
        /// </summary>
        public static List<Func<string>> Eula { get; } = new() { () => DisclaimerText };

        /// <summary>
        /// A list of markup strings that will be formattet in the app information and guide pages.
        /// </summary>
        public static List<(Func<string> header, Func<string> text, List<(Func<string> text, Action<object> action)?> buttons)> AdditionalInfos { get; } = new();
        #endregion

        #region Zallanex Red
        private static string _redClient;
        /// <summary>
        /// Same throwing rule as AppName, so it must be set before its first read.
        /// </summary>
        public static string RedClient
        {
            get => _redClient
                ?? throw new NullReferenceException();
            // Setting null is accepted but puts the property back into its throwing state.
            set => _redClient = value;
        }

        private static string _redRealm;
        /// <summary>
        /// Unlike the client, the realm never throws: while the field is null the getter returns
        /// "pribero".
        /// </summary>
        public static string RedRealm
        {
            // The fallback is applied on every read and never stored, so assigning null later
            // restores the default.
            get => _redRealm
                ?? "pribero";
            set => _redRealm = value;
        }

        private static string _redTenant;
        /// <summary>
        /// Returns "red-control-pribero" while unset, and assigning null restores that default, as
        /// with RedRealm.
        /// </summary>
        public static string RedTenant
        {
            get => _redTenant
                ?? "red-control-pribero";
            set => _redTenant = value;
        }

        private static string _redAuthRedirect;
        /// <summary>
        /// Throws on read while unset, like RedClient.
        /// </summary>
        public static string RedAuthRedirect
        {
            get => _redAuthRedirect
                ?? throw new NullReferenceException();
            set => _redAuthRedirect = value;
        }

        private static string _redTab;
        /// <summary>
        /// Falls back to "Red" while unset, so callers always get a non-null name.
        /// </summary>
        public static string RedTab
        {
            get => _redTab
                ?? "Red";
            set => _redTab = value;
        }
        #endregion

        #region Content Manager
        private static string _contentManagerApp;
        /// <summary>
        /// All three content manager values follow the throwing rule, so each one must be assigned
        /// on its own before its first read.
        /// </summary>
        public static string ContentManagerApp
        {
            get => _contentManagerApp
                ?? throw new NullReferenceException();
            set => _contentManagerApp = value;
        }

        private static string _contentManagerDefaultUrl;
        public static string ContentManagerDefaultUrl
        {
            get => _contentManagerDefaultUrl
                ?? throw new NullReferenceException();
            set => _contentManagerDefaultUrl = value;
        }

        private static string _contentManagerDefaultAutoFill;
        public static string ContentManagerDefaultAutoFill
        {
            get => _contentManagerDefaultAutoFill
                ?? throw new NullReferenceException();
            set => _contentManagerDefaultAutoFill = value;
        }
        #endregion

        #region TERA
        private static string _teraPortalDefaultUrl;
        /// <summary>
        /// Both TERA portal values throw on read until they are assigned; setting one does not
        /// supply the other.
        /// </summary>
        public static string TeraPortalDefaultUrl
        {
            get => _teraPortalDefaultUrl
                ?? throw new NullReferenceException();
            set => _teraPortalDefaultUrl = value;
        }

        private static string _teraPortalDefaultAutoFill;
        public static string TeraPortalDefaultAutoFill
        {
            get => _teraPortalDefaultAutoFill
                ?? throw new NullReferenceException();
            set => _teraPortalDefaultAutoFill = value;
        }

        /// <summary>
        /// In-memory copy only; it stays null until SetWelsaliaDefaultTenant runs, and while it is
        /// null the getter falls through to the registry.
        /// </summary>
        private static string _welsaliaDefaultTenant;
        /// <summary>
        /// Writes the field first, then stores the same value through the registry under the key
        /// "_welsaliaDefaultTenant", which comes from nameof. Renaming the field changes that key,
        /// so values saved under the old name would no longer be read. With a null registry service
        /// only the field is set. The TrySetValue result is ignored, so a failed store still leaves
        /// the field updated for this process.
        /// </summary>
        public static void SetWelsaliaDefaultTenant(IRegistryService registryService, string value)
        {
            // Set env
            _welsaliaDefaultTenant = value;

            // Set settings
            registryService?.TrySetValue(nameof(_welsaliaDefaultTenant), value);
        }
        /// <summary>
        /// Resolves in the order field, then registry, then empty string. A registry value is not
        /// copied into the field, so every call made while the field is unset queries the registry
        /// again.
        /// </summary>
        public static string GetWelsaliaDefaultTenant(IRegistryService registryService)
        {
            // Get from env, else try settings
            string val = null;
            // Example: field null and registry returns "t1" gives "t1". If the registry is null,
            // the lookup fails or it returns only whitespace, the conditional yields the
            // still-null field and the final ?? gives an empty string. If the field is "x", the
            // result is "x" and the registry is never touched.
            return _welsaliaDefaultTenant
                ?? (registryService != null && registryService.TryGetValue(nameof(_welsaliaDefaultTenant), out val)
                    && !string.IsNullOrWhiteSpace(val) ? val : _welsaliaDefaultTenant)
                ?? string.Empty;
        }

        private static string _welsaliaDefaultUsername;
        /// <summary>
        /// Never throws and never returns null: an unset value reads as an empty string.
        /// </summary>
        public static string WelsaliaDefaultUsername
        {
            get => _welsaliaDefaultUsername
                ?? string.Empty;
            set => _welsaliaDefaultUsername = value;
        }

        private static string _welsaliaDefaultPassword;
        /// <summary>
        /// Uses the same empty-string fallback as the username; unlike the tenant, its setter
        /// writes only the static field and nothing goes to the registry.
        /// </summary>
        public static string WelsaliaDefaultPassword
        {
            get => _welsaliaDefaultPassword
                ?? string.Empty;
            set => _welsaliaDefaultPassword = value;
        }
        #endregion

        #region App Features
        /// <summary>
        /// Shall the tenant entry be shown?
        /// </summary>
        public static bool ShowTenantEntry = true;

        /// <summary>
        /// Whether the app should support NFC communication.
        /// </summary>
        public static bool NfcSupport = false;

        /// <summary>
        /// Whether the app should support BLE communication.
        /// </summary>
        public static bool BleSupport = false;

        /// <summary>
        /// Whether the app should support WiFi communication.
        /// </summary>
        public static bool WifiSupport = false;

        /// <summary>
        /// Whether the app should support TERA communication.
        /// </summary>
        public static bool TeraSupport = false;

        /// <summary>
        /// Whether the app should support RED communication.
        /// </summary>
        public static bool RedSupport = false;

        /// <summary>
        /// Whether the app should depict the alarms.
        /// </summary>
        public static bool AlarmsSupport = false;

        /// <summary>
        /// Whether the app should depict the logging data.
        /// </summary>
        public static bool DataSupport = false;

        /// <summary>
        /// Whether the app should depict the device parameters.
        /// </summary>
        public static bool ParametersSupport = false;

        /// <summary>
        /// Whether the app should depict the configurations.
        /// </summary>
        public static bool ConfigurationsSupport = false;

        /// <summary>
        /// Whether the app should show the share device function.
        /// </summary>
        public static bool ShareSupport = false;

        /// <summary>
        /// Whether the app should show the units dialog.
        /// </summary>
        public static bool UnitsSupport = false;

        /// <summary>
        /// Whether the app should support pgdx personality parsing.
        /// </summary>
        public static bool PgdxSupport = false;

        /// <summary>
        /// Whether the app should support wifi gtw personality parsing.
        /// </summary>
        public static bool WifiGtwSupport = false;

        /// <summary>
        /// Whether the app should support cpco personality parsing.
        /// </summary>
        public static bool CpcoSupport = false;

        /// <summary>
        /// Shall the news tab be shown?
        /// </summary>
        public static bool ShowNews = true;

        /// <summary>
        /// Shall the marketing tab be shown?
        /// </summary>
        public static bool ShowMarketing = true;

        /// <summary>
        /// Shall live data be shown in a chart?
        /// </summary>
        public static bool LiveSupport = false;

        /// <summary>
        /// Shall log data be shown in a chart?
        /// </summary>
        public static bool GraphSupport = false;

        /// <summary>
        /// Shall log events be shown?
        /// </summary>
        public static bool EventSupport = false;

        /// <summary>
        /// A list of log download periods to be shown on the log settings page.
        /// </summary>
        public static Dictionary<(int Interval, Func<string> Text), bool> LogDownloadPeriods = new()
        {
            { (1, () => LogLengthDaily), true },
            { (2, () => LogLengthWeekly), true },
            { (3, () => LogLengthMontly), true },
            { (4, () => LogLengthSixMonths), true }
        };

        /// <summary>
        /// Whether auto update packages shall be shown in the settings.
        /// </summary>
        public static bool EnableAutoUpdatePackage = true;

        /// <summary>
        /// The default value for auto update packages.
        /// </summary>
        public static AutoUpdatePackageStatus AutoUpdatePackageDefaultValue = AutoUpdatePackageStatus.EnabledWiFi;

        /// <summary>
        /// Whether the app should automatically connect to a device on detection.
        /// </summary>
        public static bool EnableAutoConnect = false;

        /// <summary>
        /// The path to load and display the page logo from.
        /// </summary>
        public static string PageLogo = null;

        /// <summary>
        /// Whether a save configurations to controller button shall be visible in the dynamic view.
        /// </summary>
        public static bool DynamicView_ShowSaveConfigurationButton;

        /// <summary>
        /// Whether the notification on restart to change language string should be shown in the setting view.
        /// </summary>
        public static bool SettingsView_ShowRestartAppToChangeLanguage;

        /// <summary>
        /// Whether the diagnostics settings shall show the package digits.
        /// </summary>
        public static bool ShowSettingDigits = false;

        /// <summary>
        /// Languages supported by the app. Valid codes are [en-US, it-IT, ru-RU, pl-PL, de-DE, zh-CN, es-ES, fr-FR, ko-KR, pt-PT, el-GR, th-TH].
        /// </summary>
        public static string[] SupportedLanguages = new string[] { "en-US", "it-IT", "ru-RU", "pl-PL", "de-DE", "zh-CN", "es-ES", "fr-FR", "ko-KR", "pt-PT", "el-GR", "th-TH" };

        /// <summary>
        /// Whether a menu logout item shall be shown to the user if it's logged in.
        /// </summary>
        public static bool ShowMenuRedLogin = false;

        /// <summary>
        /// Whether to show device image in device page view.
        /// </summary>
        public static bool ShowDeviceImage = true;

        /// <summary>
        /// Whether to use the Set BLE Name in other devices than Pribero.
        /// </summary>
        public static bool EnableSetBleName = false;
        #endregion
    }
}
