/*
 * Shows a page whose appearing step branches on its binding context: when unbound it hands control
 * to a factory-built view model, and when bound it runs the base page's appearing logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class WarningsListView : InitContentPage
    {
        public WarningsListView ()
        {
            InitializeComponent ();
        }

        protected override void OnAppearing()
        {
            if (BindingContext == null)
            {
                var vm = MasterPageViewModel.HomeViewModelFactory();
                // If the factory returns null nothing is activated, but the return still skips the
                // base appearing logic.
                vm?.Appear();
                return;
            }

            base.OnAppearing();
        }

    }
}
