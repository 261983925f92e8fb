using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.Red;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// This dialog provides two buttons (negative and positive) and can be used for asking questions.
    /// </summary>
    [XamlFilePath("Views/Dialogs/NewRedUnitDialogView.xaml")]
    public partial class NewRedUnitDialogView : PopupPage
    {
        /// <summary>
        /// Gets the view model
        /// </summary>
        private NewRedUnitDialogViewModel ViewModel => BindingContext as NewRedUnitDialogViewModel;

        /// <summary>
        /// Creates a new popup dialog (using Xamarin binding).
        /// </summary>
        public NewRedUnitDialogView()
        {
            InitializeComponent();

            // The dialog width should not surpass the maximum width (the available width is chosen if it is lower than the maximum)
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        /// <summary>
        /// Executed when the positive button is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.CanComplete)
            {
                ViewModel.Result = (new RedModel(
                    ViewModel.SelectedModel?.Code,
                    ViewModel.SelectedModel?.Description,
                    ViewModel.SelectedPort?.Code.ToString(),
                    ViewModel.SelectedModel?.Protocol,
                    ViewModel.SelectedBaudrate,
                    ViewModel.SelectedAddress,
                    ViewModel.IpAddress
                ), ViewModel?.Description, false);
                if (PopupNavigation.Instance.PopupStack.Contains(this))
                    await PopupNavigation.Instance.RemovePageAsync(this, true);

                ViewModel?.ManualResetEvent?.Set();
            }
        }

        /// <summary>
        /// Executed when the item is tapped
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.Result = (new RedModel(
                ViewModel.SelectedModel?.Code,
                ViewModel.SelectedModel?.Description,
                ViewModel.SelectedPort?.Code.ToString(),
                ViewModel.SelectedModel?.Protocol,
                ViewModel.SelectedBaudrate,
                ViewModel.SelectedAddress,
                ViewModel.IpAddress
            ), ViewModel?.Description, true);
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Executed when the negative button is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            ViewModel?.ManualResetEvent?.Set();
        }
    }
}
