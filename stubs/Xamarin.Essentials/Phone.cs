// Stand-in for Xamarin.Essentials' Android layer: the phone as the Android host stand-in (stubs/AndroidHost) gives it.
// The host hands its settings over in environment variables, as it does to the Bluetooth LE stand-in:
// OBVAVEX_HOST_DATA (the data directory, whose layout the host's README gives), OBVAVEX_HOST_TABLET (set: a tablet),
// OBVAVEX_HOST_PICK_FILE (what the file picker returns) and OBVAVEX_HOST_LOCATION (where the phone is).
using System;
using System.Globalization;
using System.IO;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The host's settings and folders, and its log (host.log), which the members of this assembly use.
    /// </summary>
    internal static class Phone
    {
        private static readonly object syncRoot = new object();

        /// <summary>The data directory of the host (the phone's storage), or null when no host runs.</summary>
        public static string DataDirectory => Environment.GetEnvironmentVariable("OBVAVEX_HOST_DATA");

        /// <summary>Whether the phone is a tablet.</summary>
        public static bool Tablet => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("OBVAVEX_HOST_TABLET"));

        /// <summary>The file the user picks in the system's file picker; null: the picker is canceled.</summary>
        public static string PickFile => Environment.GetEnvironmentVariable("OBVAVEX_HOST_PICK_FILE");

        /// <summary>
        /// Where the phone is: <c>LAT,LON</c>, then the place there, if known, as
        /// <c>;street;number;postal code;locality;district;country</c>; null: the phone has no position.
        /// </summary>
        public static string[] Location => Environment.GetEnvironmentVariable("OBVAVEX_HOST_LOCATION")?.Split(';');

        /// <summary>The folder <paramref name="name"/> of the data directory, created.</summary>
        public static string Folder(string name)
        {
            string data = DataDirectory;
            if (string.IsNullOrEmpty(data))
                throw new InvalidOperationException("no host runs: OBVAVEX_HOST_DATA names no data directory");
            string folder = Path.Combine(data, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Writes <paramref name="line"/> to the host's log, as the host writes what the system does.</summary>
        public static void Log(string line)
        {
            string data = DataDirectory;
            if (string.IsNullOrEmpty(data))
                return;
            lock (syncRoot)
            {
                try
                {
                    File.AppendAllText(Path.Combine(data, "host.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {line}{Environment.NewLine}");
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>Reads a number of the location setting.</summary>
        public static double Number(string text) => double.Parse(text.Trim(), CultureInfo.InvariantCulture);
    }
}
