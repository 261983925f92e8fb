// Stand-in for the language service on Android (DroidLanguageService, which reads the system locale): the system
// language is the host's setting, else the culture of the process.
using ObvaVex.Commissioning.Mobile.Services;

namespace AndroidHost.Services
{
    /// <summary>
    /// Gives the system language.
    /// </summary>
    public class HostLanguageService : LanguageService
    {
        /// <summary>The system language as language-COUNTRY ("en-US" for any English).</summary>
        public override string GetSystemLanguage()
        {
            return Host.Current?.Settings.SystemLanguage ?? new HostSettings().SystemLanguage;
        }
    }
}
