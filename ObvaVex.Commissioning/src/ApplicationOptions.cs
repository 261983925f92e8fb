using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ObvaVex.Commissioning
{
    /// <summary>
    /// Options of the application as a whole.
    /// </summary>
    public static class ApplicationOptions
    {
        private const string DEFAULT_LANGUAGE = "en-US";
        private static Dictionary<string, string> availableLanguages;

        /// <summary>
        /// The languages of the application's texts, native name to culture name ("en-US"): English, which the
        /// neutral resources hold, and each culture whose satellite resources sit beside this assembly. The application
        /// head may add or remove entries.
        /// </summary>
        public static Dictionary<string, string> AvailableLanguages => availableLanguages ?? (availableLanguages = FindAvailableLanguages());

        private static Dictionary<string, string> FindAvailableLanguages()
        {
            var english = CultureInfo.GetCultureInfo(DEFAULT_LANGUAGE);
            var languages = new Dictionary<string, string> { [english.NativeName] = english.Name };

            var assembly = typeof(ApplicationOptions).Assembly;
            string directory;
            try
            {
                directory = Path.GetDirectoryName(assembly.Location);
            }
            catch (Exception)
            {
                return languages;
            }

            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                return languages;
            }

            var satellite = assembly.GetName().Name + ".resources.dll";
            foreach (var folder in Directory.GetDirectories(directory))
            {
                if (!File.Exists(Path.Combine(folder, satellite)))
                {
                    continue;
                }

                try
                {
                    var culture = CultureInfo.GetCultureInfo(Path.GetFileName(folder));
                    if (!languages.ContainsValue(culture.Name))
                    {
                        languages[culture.NativeName] = culture.Name;
                    }
                }
                catch (CultureNotFoundException)
                {
                }
            }

            return languages;
        }
    }
}
