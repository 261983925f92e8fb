/*
 * Shows the page asking the user to update the app; with no view model it hands control to the
 * home view model instead.
 */
namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
    using ObvaVex.Commissioning.Mobile.UI.ViewModels;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public partial class ForceAppUpdateView : InitContentPage
    {
        public ForceAppUpdateView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (this.BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
                return;
            }

            base.OnAppearing();
        }
    }
}
