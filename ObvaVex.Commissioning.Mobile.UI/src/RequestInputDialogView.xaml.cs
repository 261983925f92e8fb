/*
 * Shows a popup that asks for a text value and hands it back through its view model. When the
 * binding context changes, the view model's KeyboardType picks the entry's keyboard and marks the
 * page ready. After that, each text change runs the optional Validate delegate and stores its
 * output as ErrorText. Confirming, by button or by the entry's Completed event, validates again
 * and stops if IsErrorVisible; otherwise it copies Value to Result, while cancelling sets Result
 * to null. Both outcomes remove the page from the popup stack if it is still there, then set the
 * view model's ManualResetEvent so a waiting caller can read Result.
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
    public partial class RequestInputDialogView : PopupPage
    {
        #region [ Properties ]

        /// <summary>
        /// Stays false until OnBindingContextChanged has run, so TextChanged events raised before
        /// that skip validation.
        /// </summary>
        protected bool isReady = false;

        private RequestInputDialogViewModel ViewModel => this.BindingContext as RequestInputDialogViewModel;

        #endregion

        #region [ Constructors ]

        public RequestInputDialogView()
        {
            InitializeComponent();

            // Caps the width at DIALOGS_MAX_WIDTH; for example, with a 360-wide main page and a
            // larger cap, the dialog takes 360.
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

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            //Set keyboard
            switch (ViewModel?.KeyboardType)
            {
                case DialogInputType.Email: this.CustomEntry.Keyboard = Keyboard.Email; break;
                case DialogInputType.NumberDecimal: this.CustomEntry.Keyboard = Keyboard.Numeric; break;
                case DialogInputType.NumberOnly: this.CustomEntry.Keyboard = Keyboard.Numeric; break;
                case DialogInputType.Password: this.CustomEntry.Keyboard = Keyboard.Default; break;
                default: this.CustomEntry.Keyboard = Keyboard.Default; break;
            }

            this.isReady = true;
        }

        /// <summary>
        /// Result is set only once validation passes, and the event is set only after the removal
        /// is awaited, so a waiter resumes after the popup has closed.
        /// </summary>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            //Validation
            if (ViewModel.Validate != null) ViewModel.ErrorText = ViewModel.Validate(ViewModel.Value);

            //Check if valid and return
            if (ViewModel.IsErrorVisible) return;

            //Set result
            this.ViewModel.Result = ViewModel.Value;

            //Close popup
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            //Release lock
            this.ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Cancelling skips validation and leaves null as the result, still releasing the waiter.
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
        /// Runs the same validate, store, close and release sequence as the positive button.
        /// </summary>
        private async void NoBorderEntry_Completed(object sender, EventArgs e)
        {
            //Validation
            if (ViewModel.Validate != null) ViewModel.ErrorText = ViewModel.Validate(ViewModel.Value);

            //Check if valid and return
            if (ViewModel.IsErrorVisible) return;

            //Set result
            this.ViewModel.Result = ViewModel.Value;

            //Close popup
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            //Release lock
            this.ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Validates the incoming NewTextValue; the confirm handlers validate ViewModel.Value
        /// instead.
        /// </summary>
        private void NoBorderEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Validation
            if (isReady && ViewModel.Validate != null)
                ViewModel.ErrorText = ViewModel.Validate(e.NewTextValue);
        }

        #endregion
    }
}
