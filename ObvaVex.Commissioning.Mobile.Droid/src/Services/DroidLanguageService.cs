/*
 * Reports the device locale as language-country, with every English locale collapsed to "en-US".
 * For example, French in Canada gives "fr-CA".
 */
using ObvaVex.Commissioning.Mobile.Services;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidLanguageService : LanguageService
    {
        public override string GetSystemLanguage()
        {
            var java = Java.Util.Locale.Default;

            if (java.Language.Equals("en"))
                return "en-US";
            return java.Language + "-" + java.Country;
        }
    }
}
