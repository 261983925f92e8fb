/*
 * Code-behind for a popup that asks the user for several values, using a
 * RequestMultipleInputViewModel as BindingContext. The positive button closes the popup only when
 * the view model's ResultList returns true, while the negative button sets Result to null and
 * closes it. Both buttons then set the view model's ManualResetEvent, which releases any code
 * waiting for the answer. Each entry's error text is cleared while the user types and is set again
 * by that entry's Validation when the entry loses focus.
 */
using ObvaVex.Commissioning.Mobile;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Request multilpe values from user Popup
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestMultipleInputView
    {
        RequestMultipleInputViewModel ViewModel => BindingContext as RequestMultipleInputViewModel;

        /// <summary>
        /// Create new Request Dialog
        /// </summary>
        public RequestMultipleInputView()
        {
            InitializeComponent();
            // The width is the smaller of the page width and the maximum, so on a narrow screen
            // the dialog uses the full page width.
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (ViewModel.ResultList())
            {
                // The popup is removed only if it is still on the stack.
                if (PopupNavigation.Instance.PopupStack.Contains(this))
                {
                    await PopupNavigation.Instance.RemovePageAsync(this);
                }
                // The event is set after the popup is removed, so the waiting code resumes only
                // once the dialog is gone.
                ViewModel?.ManualResetEvent?.Set();
            }
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // A null Result marks the dialog as cancelled for the waiting code.
            ViewModel.Result = null;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            ViewModel?.ManualResetEvent?.Set();
        }

        private void NoBorderEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as CustomControls.NoBorderEntry;
            if (entry != null)
            {
                var item = entry.BindingContext as RequestMultipleInputViewModel.EntryInputDataViewModel;
                if (item != null)
                {
                    // Clearing the error here hides stale errors while the user edits; validation
                    // runs again when the entry loses focus.
                    item.ErrorString = null;
                }
            }
        }

        private void NoBorderEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = sender as CustomControls.NoBorderEntry;
            if (entry != null)
            {
                var item = entry.BindingContext as RequestMultipleInputViewModel.EntryInputDataViewModel;
                if (item != null)
                {
                    if (item.Validation != null)
                    {
                        // The string returned by Validation becomes the error text, and a null
                        // return clears it.
                        item.ErrorString = item.Validation.Invoke(item.DefaultValue);
                    }
                }
            }
        }
    }
}
