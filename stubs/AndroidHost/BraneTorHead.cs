// Stand-in for 001's Android head (BraneTor.Droid.MainActivity): what the build's activity gives the shared app, that
// is its application constants, its assemblies, its application instance and its theme resources.
using System;
using System.Collections.Generic;
using BraneTor.Resources;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace AndroidHost
{
    /// <summary>
    /// The BraneTor build as its MainActivity sets it up.
    /// </summary>
    public static class BraneTorHead
    {
        public const string APP_NAME = "BraneTor";
        public const string DROID_APP_PACKAGE_NAME = "com.pridano.fentator";

        /// <summary>The package name of the Android app.</summary>
        public static string PackageName => DROID_APP_PACKAGE_NAME;

        /// <summary>The app's version (the package's version name on Android): the version of the BraneTor assembly.</summary>
        public static string AppVersion => typeof(BraneTor.UI.App).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";

        /// <summary>The app's build number.</summary>
        public static string AppBuild => (typeof(BraneTor.UI.App).Assembly.GetName().Version?.Revision ?? 0).ToString();

        /// <summary>The platform named in the app's logs and backups.</summary>
        public const string PlatformName = "AndroidHost";

        /// <summary>
        /// The build's orientation (a tablet in landscape, a phone in portrait) and assemblies, which the IoC container
        /// searches for views.
        /// </summary>
        public static void LoadCustomAssemblies()
        {
            // The orientation enum has no FORCE_LANDSCAPE / FORCE_PORTRAIT members: the nearest are used.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                ApplicationConstants.Orientation = ScreenOrientationRequest.LandscapeLeft;
            }
            else
            {
                ApplicationConstants.Orientation = ScreenOrientationRequest.Portrait;
            }

            ObvaVex.IoC.Instance.AddCustomAssembly(typeof(BraneTor.UI.App).Assembly);
        }

        /// <summary>The build's application.</summary>
        public static ObvaVex.Commissioning.Mobile.UI.App GetCustomApplicationInstance()
        {
            return ObvaVex.IoC.Instance.Resolve<BraneTor.UI.App>();
        }

        /// <summary>The build's theme resources.</summary>
        public static void SetCustomThemes(ThemeEnum isDark)
        {
            Application.Current.Resources["InfoPageLogo"] = "elrara_logo.png";
        }

        /// <summary>The build's application constants: name, cloud services, features, languages and EULA.</summary>
        public static void SetCustomApplicationConstants()
        {
            // PRODUCT INFO
            ApplicationConstants.AppName = APP_NAME;

            ApplicationConstants.RedClient = "controlla";
            ApplicationConstants.RedAuthRedirect = "controlla";
            ApplicationConstants.ContentManagerApp = "controlla";
            ApplicationConstants.ContentManagerDefaultUrl = "";
            ApplicationConstants.ContentManagerDefaultAutoFill = string.Empty;

            ApplicationConstants.TeraPortalDefaultUrl = "tenant.portal.example";
            ApplicationConstants.TeraPortalDefaultAutoFill = string.Empty;
            ApplicationConstants.ShowTenantEntry = true;

            ApplicationConstants.NfcSupport = false;
            ApplicationConstants.BleSupport = true;
            ApplicationConstants.WifiSupport = false;
            ApplicationConstants.TeraSupport = false;
            ApplicationConstants.RedSupport = false;
            ApplicationConstants.AlarmsSupport = false;
            ApplicationConstants.DataSupport = false;
            ApplicationConstants.ParametersSupport = false;
            ApplicationConstants.ConfigurationsSupport = false;
            ApplicationConstants.UnitsSupport = false;
            ApplicationConstants.PgdxSupport = true;
            ApplicationConstants.WifiGtwSupport = true;
            ApplicationConstants.CpcoSupport = true;
            ApplicationConstants.LiveSupport = true;
            ApplicationConstants.GraphSupport = true;
            ApplicationConstants.EventSupport = true;

            ApplicationConstants.LogDownloadPeriods = new Dictionary<(int, Func<string>), bool>()
            {
                { (1, () => ApplicaStrings.LogLengthDaily), true},
                { (2, () => ApplicaStrings.LogLengthWeekly), true},
                { (3, () => ApplicaStrings.LogLengthMontly), true},
                { (4, () => ApplicaStrings.LogLengthSixMonths), false},
            };

            ApplicationConstants.DynamicView_ShowSaveConfigurationButton = true;

            ApplicationConstants.EnableAutoConnect = false;

            ApplicationConstants.ShowDeviceImage = false;

            ApplicationConstants.EnableSetBleName = true;

            ApplicationConstants.EnableAutoUpdatePackage = true;
            ApplicationConstants.AutoUpdatePackageDefaultValue = AutoUpdatePackageStatus.Enabled;

            ApplicationConstants.ShowNews = false;

            ApplicationConstants.ShowMarketing = false;

            ApplicationConstants.ShowFirstSetup = true;

            ApplicationConstants.SupportedLanguages = new string[] { "en-US", "it-IT", "de-DE", "es-ES", "fr-FR", "cs-CZ", "sv-SE", "hr-HR", "hu-HU", "ro-RO", "pl-PL" };

            //EULA
            ApplicationConstants.Eula.Clear();
            ApplicationConstants.Eula.Add(() => BraneTorStrings.EulaValue);

            //ADDITIONAL INFOS
            ApplicationConstants.AdditionalInfos.Clear();
            ApplicationConstants.AdditionalInfos.Add((
                    () => ApplicaStrings.DisclaimerTitle,
                    () => BraneTorStrings.EulaValue,
                    new List<(Func<string> text, Action<object> action)?>()
                    {
                        (() => ApplicaStrings.Export,(context) => {
                            ApplicationUtils.ExportDocument(ApplicaStrings.DisclaimerTitle,ApplicaStrings.DisclaimerText);
                        })
                    }
                ));

            CommissioningConstants.Whitelist_OEMID.Clear();
            CommissioningConstants.Whitelist_OEMID.Add("77444ade-cb14-404c-acc2-3ba012412ef2");
        }
    }
}
