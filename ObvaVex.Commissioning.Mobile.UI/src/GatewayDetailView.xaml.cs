using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Shows one cloud gateway of <see cref="ViewModels.GatewayDetailViewModel"/> and its devices.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewayDetailView : OptionMenuContentPage
    {
        public GatewayDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// As the gateways list: the view model loads its devices the first time it appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as ViewModels.GatewayDetailViewModel)?.OnAppear();
        }
    }
}
