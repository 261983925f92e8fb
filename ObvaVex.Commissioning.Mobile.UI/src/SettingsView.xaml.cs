/*
 * Code-behind for a settings list page. Tapping a row flips that row's switch. The page restyles
 * its button when the view model raises UpdateButtonColor, subscribing in OnAppearing and
 * unsubscribing in OnDisappearing. Shortly after appearing, it cancels the view model's custom
 * token.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class SettingsView : OptionMenuContentPage
    {
        #region - Public Constructors -

        public SettingsView()
        {
            InitializeComponent();
        }

        #endregion - Public Constructors -

        #region - Private methods -

        /// <summary>
        /// Re-entrancy guard: flipping IsSwitchToggled could raise another selection while the
        /// first is still running, and this flag makes such a nested call do nothing.
        /// </summary>
        private bool isPerformingAction;
        private SettingsViewModel ViewModel => BindingContext as SettingsViewModel;

        #endregion - Private methods -

        #region - Overrides -

        protected override void OnAppearing()
        {
            // A page without a binding context hands control to the home view model and returns
            // before base.OnAppearing runs.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                return;
            }
            base.OnAppearing();

            if (ViewModel != null)
            {
                ViewModel.UpdateButtonColor += UpdateButtonColor;

                // After a 500 ms delay, any pending operation on the view model's
                // CustomCancellationToken is cancelled; a null token is skipped.
                TaskUtils.DoActionDelayed(500, () => {  ViewModel.CustomCancellationToken?.Cancel(); }, nameof(OnAppearing));
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (ViewModel != null)
            {
                ViewModel.UpdateButtonColor -= UpdateButtonColor;
            }
        }

        private void ListView_ItemSelected(object sender, System.EventArgs e)
        {
            if ((sender as VisualElement)?.BindingContext is SettingsViewModel.SettingAdapter Item && !isPerformingAction)
            {
                isPerformingAction = true;
                Item.IsSwitchToggled = !Item.IsSwitchToggled;
                isPerformingAction = false;
            }
        }

        private void UpdateButtonColor()
        {
            // Colours are inverted on purpose: the background takes the text-colour resource and
            // the text takes the background resource. The same values apply to the enabled,
            // disabled and pressed states, so the button never changes look.
            Button.EnabledBackgroundColor = (Color)Application.Current.Resources["BaseButtonTextColor"];
            Button.DisabledBackgroundColor = (Color)Application.Current.Resources["BaseButtonTextColor"];
            Button.PressedBackgroundColor = (Color)Application.Current.Resources["BaseButtonTextColor"];

            Button.EnabledTextColor = (Color)Application.Current.Resources["BaseButtonBackgroundColor"];
            Button.DisabledTextColor = (Color)Application.Current.Resources["BaseButtonBackgroundColor"];
            Button.PressedTextColor = (Color)Application.Current.Resources["BaseButtonBackgroundColor"];
        }

        #endregion - Overrides -
    }
}
