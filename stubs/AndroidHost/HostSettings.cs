// Part of the stand-in for the Android host: its settings (command line, with environment variables as defaults).
using System;
using System.Globalization;
using System.IO;

namespace AndroidHost
{
    /// <summary>
    /// What the host is given. Everything the app and the host write goes under <see cref="DataDirectory"/>.
    /// </summary>
    public class HostSettings
    {
        /// <summary>The variable of the Bluetooth LE stand-in that lists the devices its scan finds.</summary>
        public const string BleDevicesVariable = "OBVAVEX_BLE_DEVICES";

        /// <summary>
        /// The data directory: it stands for the app's storage on the phone (its files directory and its external files
        /// directory). Default: the variable OBVAVEX_HOST_DATA. It must be given.
        /// </summary>
        public string DataDirectory { get; set; } = Environment.GetEnvironmentVariable("OBVAVEX_HOST_DATA");

        /// <summary>Whether the device is a tablet (else a phone).</summary>
        public bool Tablet { get; set; }

        /// <summary>The language of the system, e.g. "it-IT". Default: the culture of this process.</summary>
        public string Language { get; set; }

        /// <summary>Whether the system asks for the dark theme.</summary>
        public bool DarkTheme { get; set; }

        /// <summary>The file that the file pickers return (what the user would pick); null cancels the picker.</summary>
        public string PickFile { get; set; } = Environment.GetEnvironmentVariable("OBVAVEX_HOST_PICK_FILE");

        /// <summary>The folder that the folder picker returns; null cancels it.</summary>
        public string PickFolder { get; set; } = Environment.GetEnvironmentVariable("OBVAVEX_HOST_PICK_FOLDER");

        /// <summary>
        /// Where the phone is, as its location service gives it: <c>LAT,LON</c> (invariant numbers), then the address
        /// there, if known, as <c>;street;number;postal code;locality;district;country</c>. Default: the variable
        /// OBVAVEX_HOST_LOCATION; null: the phone has no position.
        /// </summary>
        public string Location { get; set; } = Environment.GetEnvironmentVariable("OBVAVEX_HOST_LOCATION");

        /// <summary>
        /// The devices the Bluetooth LE scan finds (<c>Name=host:port[/manufacturer-data-hex];...</c>, see the Bluetooth LE
        /// stand-in); null leaves the variable OBVAVEX_BLE_DEVICES as it is.
        /// </summary>
        public string BleDevices { get; set; }

        /// <summary>
        /// The file that stands for the NFC tag held to the phone (its bytes are the tag memory). Default: nfc/tag.bin in
        /// the data directory.
        /// </summary>
        public string NfcTagFile { get; set; }

        /// <summary>Whether the three periodic jobs of the Android head run (crash logs and device errors upload hourly,
        /// content update check every 15 minutes); they reach the cloud services, so they are off by default.</summary>
        public bool BackgroundJobs { get; set; }

        /// <summary>
        /// What another brand's head sets after BraneTor's application constants (its SetCustomApplicationConstants), e.g.
        /// a feature BraneTor turns off; null sets nothing. Given by code (tests), not on the command line.
        /// </summary>
        public Action HeadConstants { get; set; }

        /// <summary>Whether the host log is also written to the console.</summary>
        public bool Verbose { get; set; }

        /// <summary>
        /// What the user types on a web page that asks to sign in (the Red login page): <c>name:password</c>; null types
        /// nothing. Default: the variable OBVAVEX_HOST_WEB_LOGIN.
        /// </summary>
        public string WebLogin { get; set; } = Environment.GetEnvironmentVariable("OBVAVEX_HOST_WEB_LOGIN");

        /// <summary>
        /// Reads the settings from the command line: --data-dir DIR, --tablet, --language CODE, --dark, --pick-file PATH,
        /// --pick-folder PATH, --location LAT,LON[;ADDRESS], --ble-devices LIST, --nfc-tag PATH, --background-jobs, --verbose, --web-login NAME:PASSWORD.
        /// </summary>
        public static HostSettings Parse(string[] args)
        {
            var settings = new HostSettings();
            for (int i = 0; i < (args?.Length ?? 0); i++)
            {
                string arg = args[i];
                string Next()
                {
                    if (i + 1 >= args.Length)
                        throw new ArgumentException($"{arg} needs a value");
                    return args[++i];
                }

                switch (arg)
                {
                    case "--data-dir": settings.DataDirectory = Next(); break;
                    case "--tablet": settings.Tablet = true; break;
                    case "--language": settings.Language = Next(); break;
                    case "--dark": settings.DarkTheme = true; break;
                    case "--pick-file": settings.PickFile = Next(); break;
                    case "--pick-folder": settings.PickFolder = Next(); break;
                    case "--location": settings.Location = Next(); break;
                    case "--ble-devices": settings.BleDevices = Next(); break;
                    case "--nfc-tag": settings.NfcTagFile = Next(); break;
                    case "--background-jobs": settings.BackgroundJobs = true; break;
                    case "--verbose": settings.Verbose = true; break;
                    case "--web-login": settings.WebLogin = Next(); break;
                    default: throw new ArgumentException($"unknown setting {arg}");
                }
            }
            if (string.IsNullOrWhiteSpace(settings.DataDirectory))
                throw new ArgumentException("the data directory is not given (--data-dir DIR or OBVAVEX_HOST_DATA)");
            return settings;
        }

        /// <summary>The full path of the data directory.</summary>
        public string FullDataDirectory => Path.GetFullPath(DataDirectory);

        /// <summary>The system language as Android gives it (language-COUNTRY, "en" as "en-US").</summary>
        public string SystemLanguage
        {
            get
            {
                string name = !string.IsNullOrWhiteSpace(Language) ? Language : CultureInfo.CurrentUICulture.Name;
                if (string.IsNullOrEmpty(name) || name.Split('-')[0].Equals("en", StringComparison.OrdinalIgnoreCase))
                    return "en-US";
                return name;
            }
        }
    }
}
