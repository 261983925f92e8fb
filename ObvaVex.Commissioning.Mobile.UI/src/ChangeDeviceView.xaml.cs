/*
 * Page for changing device that, when it has a view model, makes the view model initialize on
 * every appearance before the base appearance logic runs; without one, it makes the home view
 * model appear instead.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Page used to change device.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeDeviceView : InitContentPage
    {
        #region Properties

        private ChangeDeviceViewModel ViewModel => BindingContext as ChangeDeviceViewModel;

        #endregion

        #region Constructors

        /// <inheritdoc />
        public ChangeDeviceView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
            }
            else
            {
                // Runs on every appearance, not only the first, and before base.OnAppearing.
                ViewModel.OnInizialize();
                base.OnAppearing();
            }
        }
        #endregion
    }
}
