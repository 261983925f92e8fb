/*
 * Each of the three buttons maps to a DialogResult: update gives Yes, remind me later gives No,
 * and cancel gives Cancel. Close stores the result on the bound view model, removes the page from
 * the popup stack if it is still there, and then sets the view model's ManualResetEvent to release
 * a waiting caller.
 */
using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views.Popups
{
    /// <summary>
    /// Offers a firmware update: update (Yes), remind me later (No) or cancel (Cancel).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowFirmwareUpdateView : PopupPage
    {
        private ShowFirmwareUpdateViewModel ViewModel => BindingContext as ShowFirmwareUpdateViewModel;

        public ShowFirmwareUpdateView()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        private void UpdateButton_Clicked(object sender, EventArgs e) => Close(DialogResult.Yes);

        private void RemindMeLaterButton_Clicked(object sender, EventArgs e) => Close(DialogResult.No);

        private void CancelButton_Clicked(object sender, EventArgs e) => Close(DialogResult.Cancel);

        private async void Close(DialogResult result)
        {
            ShowFirmwareUpdateViewModel viewModel = ViewModel;
            // Without a bound view model there is nowhere to put the result, so the page stays
            // open and nothing is signalled.
            if (viewModel == null)
                return;

            viewModel.Result = result;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            viewModel.ManualResetEvent?.Set();
        }
    }
}
