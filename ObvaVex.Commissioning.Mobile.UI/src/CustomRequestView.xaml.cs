/*
 * Popup dialog in which the user picks a node from a tree of plants. A tap stores the node as the
 * view model's selection and recolours the positive button. The positive button writes the node's
 * ID and its parent's ID to the view model's Result. The negative button clears Result. Either
 * button that closes the popup then sets the view model's ManualResetEvent, releasing a thread
 * that waits for the answer.
 */
#pragma warning disable CS1591 // Supress waring: Missing XML comment for publicly visible type or member
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomRequestView : PopupPage
    {
        #region Private properties

        /// <summary>
        /// Cast with as, so this is null when the binding context is unset or of another type.
        /// </summary>
        private ViewModels.CustomRequestViewModel ViewModel => BindingContext as ViewModels.CustomRequestViewModel;

        #endregion Private properties

        #region Constructors

        /// <summary>
        /// Public constructor.
        /// </summary>
        public CustomRequestView()
        {
            // The constructor reads Application.Current.MainPage.Width, so a main page must
            // already exist when this popup is created.
            InitializeComponent();

            // Apply max with to the dialog.
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion Constructors

        #region Private methods

        private void UpdateButtonColor()
        {
            // Grey description colour until a node is selected, hinting that the positive button
            // will not yet accept.
            PositiveButton.TextColor = ViewModel?.SelectedPlant != null ?
                (Color)Application.Current.Resources["BaseTextIconColor"] :
                (Color)Application.Current.Resources["BaseDescriptionColor"];
        }

        #endregion Private methods

        #region Event handlers

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            var selectedItem = ViewModel?.SelectedPlant;
            // Cleared first so a click without a selection leaves null rather than an earlier
            // answer.
            ViewModel.Result = null;

            // Only close the dialog when is a leaf selected.
            if (selectedItem == null)
            {
                // Returning here keeps the popup open and leaves the event unset, so the waiting
                // thread stays blocked.
                return;
            }
            else
            {
                // The answer is a pair of the chosen node's ID and its parent's ID.
                ViewModel.Result = (selectedItem.ID, selectedItem.Parent.ID);
            }

            // Check if popup stack contains this page, and remove.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                // Awaiting removal before setting the event means the waiting thread resumes only
                // after the popup has left the stack.
                await PopupNavigation.Instance.RemovePageAsync(this);
            }

            // Unlock background thread.
            ViewModel?.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // A null Result tells the waiting side that the dialog was cancelled.
            ViewModel.Result = null;

            // Check if popup stack contains this page, and remove.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }

            // Unlock background thread.
            ViewModel?.ManualResetEvent?.Set();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // The tapped view's binding context is taken as the node; any other context makes
                // the selection null.
                ViewModel.SelectedPlant = (sender as View)?.BindingContext as ViewModels.CustomRequestViewModel.CustomTreeNode;
            }
            // Runs even without a view model, in which case the button gets the description
            // colour.
            UpdateButtonColor();
        }
        #endregion Event handlers
    }
}
#pragma warning restore CS1591 // Supress waring: Missing XML comment for publicly visible type or member
