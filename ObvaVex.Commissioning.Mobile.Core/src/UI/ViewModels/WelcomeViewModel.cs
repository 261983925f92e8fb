/*
 * Supplies welcome-screen text: a title formatted from a resource string plus the app name, a
 * resource description, and flags showing each only when it has visible text.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class WelcomeViewModel : BaseMobileNavigableViewModel
    {
        public string Title => string.Format(ApplicaStrings.WelcomeTitle, ApplicationConstants.AppName);
        public string Description => ApplicaStrings.Description;
        /// <summary>
        /// Title is reformatted on every read; empty or whitespace-only text reports false.
        /// </summary>
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);
        public bool IsDescriptionVisible => !string.IsNullOrWhiteSpace(Description);
    }
}
