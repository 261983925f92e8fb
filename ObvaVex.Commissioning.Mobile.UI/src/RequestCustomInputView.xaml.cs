/*
 * Shows a popup that collects two values and returns them through its view model. Each button sets
 * Result, closes the popup if it is still on the popup stack, then signals the view model's reset
 * event so a waiting caller can read Result.
 */
using System;
using System.Linq;

using ObvaVex.Commissioning.Mobile.UI.ViewModels;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestCustomInputView : PopupPage
    {
        RequestCustomInputViewModel ViewModel => BindingContext as RequestCustomInputViewModel;

        public RequestCustomInputView()
        {
            InitializeComponent();

            // The dialog never exceeds the main page width or the dialog maximum; a 320-wide page
            // with a larger maximum gives 320.
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Only a label whose parent grid has a checkbox as its first child toggles anything;
            // other senders are ignored.
            var checkBox = ((sender as Label)?.Parent as Grid)?.Children[0] as CheckBox;
            if (checkBox != null)
            {
                checkBox.IsChecked = !checkBox.IsChecked;
            }
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // Result is written before the reset event is set, so the waiting side reads the
            // confirmed pair.
            ViewModel.Result = (ViewModel.Value1, ViewModel.Value2);

            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            ViewModel?.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // Null marks a cancelled dialog.
            ViewModel.Result = null;

            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            ViewModel?.ManualResetEvent?.Set();
        }
    }
}
