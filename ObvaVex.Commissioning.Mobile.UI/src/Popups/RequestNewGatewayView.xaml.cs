/*
 * Two buttons end the popup. Each stores an answer on the bound view model: either the gateway
 * box's ticked state through ResultList, or a null Result. It then takes the page off the popup
 * stack if the page is still there, and only then sets the view model's ManualResetEvent, so a
 * caller waiting on it reads an answer that is already stored.
 */
using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views.Popups
{
    /// <summary>
    /// Asks for the fields of a new gateway; the result is the entered values and whether the gateway box is ticked.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestNewGatewayView : PopupPage
    {
        private RequestNewGatewayViewModel ViewModel => BindingContext as RequestNewGatewayViewModel;

        public RequestNewGatewayView()
        {
            InitializeComponent();
            // Background taps do not close the page, so the page is left through a button that
            // records an answer first.
            CloseWhenBackgroundIsClicked = false;
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // Read once so the answer and the signal go to the same view model, even if the
            // binding context changes during the await.
            RequestNewGatewayViewModel viewModel = ViewModel;
            if (viewModel == null)
                return;

            viewModel.ResultList(GatewayCheckBox.IsChecked);
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            viewModel.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            RequestNewGatewayViewModel viewModel = ViewModel;
            if (viewModel == null)
                return;

            viewModel.Result = null;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            viewModel.ManualResetEvent?.Set();
        }
    }
}
