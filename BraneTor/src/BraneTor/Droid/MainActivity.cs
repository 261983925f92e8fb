/*
 * Android activity that specializes the shared base activity for this product through its
 * overrides. It forces landscape on tablets and portrait elsewhere, and registers this assembly
 * with the IoC container before the base assembly loading. It resolves the product App from that
 * container and always applies the light theme. It also fills the global ApplicationConstants and
 * CommissioningConstants with this product's feature flags, log periods, languages, EULA and OEM
 * whitelist.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using ObvaVex;
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.Droid;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.Utils;
using BraneTor.Resources;
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using ObvaVex.Commissioning.Mobile.Resources;
using Xamarin.CommunityToolkit.Initializer;

namespace BraneTor.Droid
{
    /// <summary>
    /// The light theme named here is also the one SetCustomThemes applies, so the activity stays
    /// light whatever theme is requested.
    /// </summary>
    [Activity(Theme = "@style/LightTheme")]
    public class MainActivity : BaseMainActivity
    {
        public const string APP_NAME = "BraneTor";
        public const string DROID_APP_PACKAGE_NAME = "com.pridano.fentator";
        /// <summary>
        /// Derived by appending ".provider" to the package name, so the two constants must change
        /// together.
        /// </summary>
        public const string DROID_PROVIDER_AUTHORITY = DROID_APP_PACKAGE_NAME + ".provider";

        protected override void LoadCustomAssemblies()
        {
            // Only tablets get landscape; phones and any other idiom fall to the portrait branch.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                ApplicationConstants.Orientation = ScreenOrientationRequest.FORCE_LANDSCAPE;
            }
            else
            {
                ApplicationConstants.Orientation = ScreenOrientationRequest.FORCE_PORTRAIT;
            }

            // Registered before base.LoadCustomAssemblies so this assembly is already known to the
            // container when the base step runs.
            IoC.Instance.AddCustomAssembly(Assembly.GetExecutingAssembly());

            base.LoadCustomAssemblies();
        }

        protected override App GetCustomApplicationInstance()
        {
            // Works only because the executing assembly was added to the container in
            // LoadCustomAssemblies.
            return IoC.Instance.Resolve<BraneTor.UI.App>();
        }

        public override void SetCustomThemes(ThemeEnum isDark)
        {
            // The isDark argument is ignored, so every requested theme ends up light.
            SetTheme(Resource.Style.LightTheme);
            // Depends on App.Current already existing when this is called.
            App.Current.Resources["InfoPageLogo"] = "elrara_logo.png";
        }

        protected override void SetCustomApplicationConstants()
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

            // Keyed by an id paired with a label function, so each label is read from the string
            // resources when shown and follows the current language. In this table the six-month
            // entry is the only one whose flag is false.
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

            // Each code is a language-REGION culture name.
            ApplicationConstants.SupportedLanguages = new string[] { "en-US", "it-IT", "de-DE", "es-ES", "fr-FR", "cs-CZ", "sv-SE", "hr-HR", "hu-HU", "ro-RO", "pl-PL" };

            //EULA
            ApplicationConstants.Eula.Clear();
            // Clearing first keeps repeated calls from stacking duplicate EULA entries.
            ApplicationConstants.Eula.Add(() => BraneTorStrings.EulaValue);

            //ADDITIONAL INFOS
            ApplicationConstants.AdditionalInfos.Clear();
            // Each entry is a title function, a body function and a list of optional (label,
            // action) buttons. The Export action ignores its context argument.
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

            // Clearing before adding leaves exactly one OEM id in the whitelist.
            CommissioningConstants.Whitelist_OEMID.Clear();
            CommissioningConstants.Whitelist_OEMID.Add("77444ade-cb14-404c-acc2-3ba012412ef2");
        }
    }
}
