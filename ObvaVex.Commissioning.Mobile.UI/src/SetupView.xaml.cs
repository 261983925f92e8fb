/*
 * Code-behind for a carousel-based setup flow. When a view model with no elements is bound, the
 * page registers GetPageView as its page factory and starts InitSetup. While shown, the page hides
 * the navigation bar and disables the gesture menu; both are restored on disappearing. Carousel
 * position changes report the index to the view model, which enables its button only on the last
 * page.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class SetupView : InitContentPage
    {
        #region - Public Consturctors -

        public SetupView()
        {
            InitializeComponent();
        }

        #endregion - Public Consturctors -

        #region - Private Methods -

        private SetupViewModel ViewModel => BindingContext as SetupViewModel;

        #endregion - Private Methods -

        #region - Overrides -

        protected override void OnBindingContextChanged()
        {
            // The empty-Elements check stops a rebind to an already-populated view model from
            // subscribing GetView again or rebuilding the setup. GetView is attached first so it
            // is in place before InitSetup runs.
            if (ViewModel != null && ViewModel.Elements.Count == 0)
            {
                ViewModel.GetView += GetPageView;
                ViewModel.InitSetup();
            }
            base.OnBindingContextChanged();
        }

        protected override void OnAppearing()
        {
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                return;
            }

            // The navigation bar is hidden and the gesture menu disabled only while this page is
            // visible. OnDisappearing reverses both.
            NavigationPage.SetHasNavigationBar(this, false);

            if (ViewModel != null)
                ViewModel.UpdateButtonColor += UpdateButtonColor;

            IoC.Instance.Resolve<IMobileNavigator>().GestureMenu(false);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            NavigationPage.SetHasNavigationBar(this, true);
            if (ViewModel != null)
                ViewModel.UpdateButtonColor -= UpdateButtonColor;
            IoC.Instance.Resolve<IMobileNavigator>()?.GestureMenu(true);
            base.OnDisappearing();
        }

        #endregion - Overrides -

        #region - Event handlers -

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            ViewModel?.ExecuteFinishCommand(true);
        }

        private void CarouselView_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            if (ViewModel == null)
                return;

            // The last index is Elements.Count - 1. With 3 elements, position 2 enables the button
            // and positions 0 and 1 disable it. With no elements the target is -1, which no
            // position matches.
            ViewModel.Index = e.CurrentPosition;

            if (e.CurrentPosition == ViewModel.Elements.Count - 1)
                ViewModel.SetButtonState(true);
            else
                ViewModel.SetButtonState(false);
        }

        /// <summary>
        /// The colours are swapped in the same way as on the settings page, and all three button
        /// states share them.
        /// </summary>
        private void UpdateButtonColor()
        {
            Button.EnabledBackgroundColor = (Color)Application.Current.Resources["BaseButtonTextColor"];
            Button.DisabledBackgroundColor = (Color)Application.Current.Resources["BaseButtonTextColor"];
            Button.PressedBackgroundColor = (Color)Application.Current.Resources["BaseButtonTextColor"];

            Button.EnabledTextColor = (Color)Application.Current.Resources["BaseButtonBackgroundColor"];
            Button.DisabledTextColor = (Color)Application.Current.Resources["BaseButtonBackgroundColor"];
            Button.PressedTextColor = (Color)Application.Current.Resources["BaseButtonBackgroundColor"];
        }

        #endregion - Event handlers -

        #region - Helper methods -

        private object GetPageView(SetupViewModel.SetupPageType setupPageType, object viewModel)
        {
            switch (setupPageType)
            {
                // Welcome pages ignore the supplied view model. Choice, and any other page type,
                // fall through to ChoiceOptionView built with that view model.
                case SetupViewModel.SetupPageType.Welcome: return new WelcomeView();
                case SetupViewModel.SetupPageType.Choice:
                default: return new ChoiceOptionView(viewModel);
            }
        }

        #endregion - Helper methods -
    }
}
