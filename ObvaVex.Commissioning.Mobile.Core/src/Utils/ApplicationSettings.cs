using ObvaVex.Commissioning.DataModels;
using ObvaVex.Utils;
using System.IO;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    public static class ApplicationSettings
    {
        /// <summary>
        /// The ble section
        /// </summary>
        public const string BLE_SECTION = "BLE";
        /// <summary>
        /// The enable section
        /// </summary>
        public const string ENABLE_SECTION = "ENABLE";
        /// <summary>
        /// The welsalia section
        /// </summary>
        public const string WELSALIA_SECTION = "WELSALIA";
        public const string TERA_SECTION = "TERA";
        public const string RED_SECTION = "RED";

        static INIFile Ini
        {
            get
            {
                try
                {
                    return new INIFile(File.Exists(WorkspacePathsProvider.ApplicationSettingsPath) ? WorkspacePathsProvider.ApplicationSettingsPath : null)
                    {
                        Encoding = Encoding.UTF8
                    };
                }
                catch { }
                return new INIFile(null)
                {
                    Encoding = Encoding.UTF8
                };
            }
        }

        /// <summary>
        /// Gets a value indicating whether [enable firmware update].
        /// </summary>
        /// <value><c>true</c> if [enable firmware update]; otherwise, <c>false</c>.</value>
        public static bool EnableFirmwareUpdate => Ini.GetField(ENABLE_SECTION, "FirmwareUpdate", false);

        /// <summary>
        /// Gets the enable languages.
        /// </summary>
        /// <value>The enable languages.</value>
        public static string EnableLanguages => Ini.GetField<string>(ENABLE_SECTION, "Languages");

        /// <summary>
        /// Gets the welsalia base URL.
        /// </summary>
        /// <value>The welsalia base URL.</value>
        public static string WelsaliaBaseURL => Ini.GetField<string>(WELSALIA_SECTION, "BaseURL");

        public static string WelsaliaPublicTenant => Ini.GetField<string>(WELSALIA_SECTION, "PublicTenant");

        public static string RedBaseURL => Ini.GetField<string>(RED_SECTION, "BaseURL");

        public static string RedBaseAuthURL => Ini.GetField<string>(RED_SECTION, "BaseAuthURL");

        public static string RedTenant => Ini.GetField<string>(RED_SECTION, "Tenant");

        public static string TeraBaseURL => Ini.GetField<string>(TERA_SECTION, "BaseURL");

        /// <summary>
        /// Gets the bleKey.
        /// </summary>
        /// <value>The bleKey.</value>
        public static string BleKey => Ini.GetField<string>(BLE_SECTION, nameof(BleKey));

    }
}
