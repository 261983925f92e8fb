using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Utils;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Application language service.
    /// </summary>
    public abstract class LanguageService
    {
        private Dictionary<string, string> managedLanguages;

        /// <summary>
        /// Sets the language. If not length arguments has been assigned, retrieves the stored application language. If there is not language stored, retrieves the default device language.
        /// </summary>
        /// <param name="language"></param>
        public string SetLanguage(string language = null)
        {
            if (string.IsNullOrWhiteSpace(language) &&
                !new MobileSettingsService().TryGetValue<string>("ApplicationLanguage", out language, "en-US"))
            {
                // Initial aplication language was set by default device language settings
                language = GetSystemLanguage() ?? "en-US";
            }

            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentUICulture = ManagedLanguagesKeys.Any(l => l.StartsWith(language.Split(new char[] { '-' }).First(), StringComparison.InvariantCultureIgnoreCase)) ? new CultureInfo(ManagedLanguagesKeys.FirstOrDefault(l => l.Equals(language)) ?? ManagedLanguagesKeys.FirstOrDefault(l => l.StartsWith(language.Split(new char[] { '-' }).First(), StringComparison.InvariantCultureIgnoreCase))) : new CultureInfo("en-US");

            if (CultureInfo.DefaultThreadCurrentUICulture == null)
            {
                CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture;
            }

            return language;
        }

        /// <summary>
        /// Gets the system language.
        /// </summary>
        public abstract string GetSystemLanguage();

        /// <summary>
        /// Languages embeded in app
        /// </summary>
        protected Dictionary<string, string> ManagedLanguages
        {
            get
            {
                if (managedLanguages == null)
                {
                    managedLanguages = new Dictionary<string, string>();
                    var locs = ApplicationConstants.SupportedLanguages.ToArray();

                    //Remove languages that refer to a differente over the same language
                    locs = locs.Where(l => l.Equals("en-US") || l.StartsWith(GetSystemLanguage().Split(new char[] { '-' }).First(), StringComparison.InvariantCultureIgnoreCase)).ToArray();

                    //Add Enabled Languages
                    if (!string.IsNullOrWhiteSpace(ApplicationSettings.EnableLanguages))
                    {
                        locs = locs.Concat(ApplicationSettings.EnableLanguages.Split(new char[] { ',' })).ToArray();
                    }

                    foreach (var loc in locs)
                    {
                        try
                        {
                            var culture = new CultureInfo(loc);

                            if (!managedLanguages.Keys.Contains(culture.Name))
                            {
                                managedLanguages.Add(culture.Name, culture.NativeName.Split(new char[] { '(' }).First().FirstCharToUpper());
                            }
                        }
                        catch
                        {
                            //Ignore cultures unavailable in current device
                            continue;
                        }
                    }
                }
                return managedLanguages;
            }
        }

        /// <summary>
        /// Gets the managed languages keys.
        /// </summary>
        /// <value>
        /// The managed languages keys.
        /// </value>
        public string[] ManagedLanguagesKeys
        {
            get
            {
                return ManagedLanguages.OrderBy(item => item.Value).Select(item => item.Key).ToArray();
            }
        }

        /// <summary>
        /// Gets the managed languages values.
        /// </summary>
        /// <value>
        /// The managed languages values.
        /// </value>
        public string[] ManagedLanguagesValues
        {
            get
            {
                return ManagedLanguages.OrderBy(item => item.Value).Select(item => item.Value).ToArray();
            }
        }
    }
}
