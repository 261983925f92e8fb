/*
 * Page listing the device's changes that turns off the NFC manager's CanPerformAction flag while
 * it is visible and turns it back on when it disappears. Without a binding context, it makes the
 * home view model appear instead.
 */
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.Views.BaseClasses;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Page used to view changes in the device.
    /// </summary>
    public partial class ChangesListView : InitContentPage
    {
        private ChangesListViewModel ViewModel => BindingContext as ChangesListViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangesListView"/> class.
        /// </summary>
        public ChangesListView()
        {
            InitializeComponent();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            if (BindingContext == null)
            {
                MasterPageViewModel.HomeViewModelFactory.Invoke()?.Appear();
            }
            else
            {
                base.OnAppearing();
                // The null-conditional chain skips the change when the view model or its NFC
                // manager is missing.
                if (ViewModel?.NFCManager?.CanPerformAction != null)
                {
                    ViewModel.NFCManager.CanPerformAction = false;
                }
            }
        }

        /// <inheritdoc />
        protected override void OnDisappearing()
        {
            if (ViewModel?.NFCManager?.CanPerformAction != null)
            {
                // Sets the flag to true on every disappearance, whatever its value was before the
                // page appeared.
                ViewModel.NFCManager.CanPerformAction = true;
            }
            base.OnDisappearing();
        }
    }
}
