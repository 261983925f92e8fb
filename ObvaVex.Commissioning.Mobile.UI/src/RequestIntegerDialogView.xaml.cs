/*
 * Shows a popup that asks for a whole number and returns it through its view model as Result. Text
 * changes run the optional Validate delegate into ErrorText. Confirming by button or by Completed
 * accepts only when no error is visible and Value parses as an int within MinValue and MaxValue
 * inclusive; otherwise nothing happens and the popup stays open. Cancelling sets Result to null.
 * Both outcomes close the popup if it is still stacked and then set the view model's
 * ManualResetEvent.
 */
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestIntegerDialogView : PopupPage
    {
        #region [ Properties ]

        private RequestIntegerDialogViewModel ViewModel => this.BindingContext as RequestIntegerDialogViewModel;

        #endregion

        #region [ Constructors ]

        public RequestIntegerDialogView()
        {
            InitializeComponent();

            // Limits the dialog to the main page width or DIALOGS_MAX_WIDTH, whichever is smaller.
            this.Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion

        #region [ Events ]

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Set focus
            this.CustomEntry.Focus();
        }

        /// <summary>
        /// With MinValue 1 and MaxValue 10, "10" yields 10, while "11", "abc" or null return early
        /// because TryParse fails or the bounds reject the parsed value.
        /// </summary>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            //Check if valid and return
            if (ViewModel.IsErrorVisible || !int.TryParse(ViewModel?.Value, out int i) || i < ViewModel.MinValue || i > ViewModel.MaxValue) return;

            //Set result
            this.ViewModel.Result = i;

            //Close popup
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            //Release lock
            this.ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Cancelling does no parsing; the null result is what a waiter sees once the event is set.
        /// </summary>
        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            //Close popup
            this.ViewModel.Result = null;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            //Release lock
            this.ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Applies the same parse and range rule as the positive button, so pressing Completed on
        /// the keyboard confirms the same way.
        /// </summary>
        private async void NoBorderEntry_Completed(object sender, EventArgs e)
        {
            //Check if valid and return
            if (ViewModel.IsErrorVisible || !int.TryParse(ViewModel?.Value, out int i) || i < ViewModel.MinValue || i > ViewModel.MaxValue) return;

            //Set result
            this.ViewModel.Result = i;

            //Close popup
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            //Release lock
            this.ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Only ErrorText is updated here; parsing and range checks happen when the input is
        /// confirmed.
        /// </summary>
        private void NoBorderEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Validation
            if (ViewModel.Validate != null)
                ViewModel.ErrorText = ViewModel.Validate(e.NewTextValue);
        }

        #endregion
    }
}
