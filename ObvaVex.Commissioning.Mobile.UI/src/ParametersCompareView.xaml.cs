/*
 * Parameter comparison page that only sends the app home when it appears without a binding
 * context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParametersCompareView : InitContentPage
    {
        public ParametersCompareView()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            if (BindingContext is null)
            {
                MasterPageViewModel.HomeViewModelFactory()?.Appear();
                return;
            }

            base.OnAppearing();
        }
    }
}
