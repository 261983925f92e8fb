/*
 * Code-behind for the page listing saved configurations: it reads its view model from
 * BindingContext, skips initialisation when none is bound, and passes a tapped row's name and path
 * to the view model's share call.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareConfigurationView : InitContentPage
    {
        /// <summary>
        /// Gets the view model that is handled by the view
        /// </summary>
        private ShareConfigurationViewModel ViewModel => BindingContext as ShareConfigurationViewModel;

        public ShareConfigurationView()
        {
            // Inits View's components
            InitializeComponent();
        }

        // Inits the view content data
        protected override void OnAppearing()
        {
            // With no view model bound, the home view model from the factory is made to appear, if
            // the factory returns one, and base.OnAppearing is skipped.
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            // Call view's initial method
            base.OnAppearing();
        }

        /// <summary>
        /// Raised by the row template's tap recognizer, so the sender is the tapped row whose
        /// BindingContext is that row's adapter; any other sender is ignored.
        /// </summary>
        private async void ListView_ItemSelected(object sender, System.EventArgs e)
        {
            // Gets selected item
            if ((sender as VisualElement)?.BindingContext is not ShareConfigurationViewModel.ShareConfigAdapter item) return;

            // Share file
            await ViewModel.ExecuteShare(item?.Name, item?.Path);
        }
    }
}
