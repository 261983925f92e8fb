/*
 * A page with no content of its own that runs its view model's logout as soon as it appears, so
 * navigating to it logs the user out.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Views.BaseClasses;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Represents the fake view behind the logout view model
    /// </summary>
    public class LogoutView : FakeNavigableView<LogoutViewModel>
    {
        /// <summary>
        /// Handles the onAppear event
        /// </summary>
        protected override void OnAppear()
        {
            // The logout call is wrapped in TaskUtils.DoAction and tagged with the name of this
            // method.
            TaskUtils.DoAction(() => ViewModel.Logout(), nameof(OnAppear));
        }
    }
}
