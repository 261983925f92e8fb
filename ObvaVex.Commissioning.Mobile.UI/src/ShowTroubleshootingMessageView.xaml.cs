/*
 * Shows a troubleshooting message whose buttons either run actions supplied by the caller or close
 * the popup and release a waiting caller. When a view model is bound, the button grid's columns
 * are collapsed to match which buttons are visible. Each click looks up its action by position in
 * DialogSettings.ButtonsActions: index 0 for the positive button, index 1 for the negative. A
 * custom action replaces the default close-and-signal step, so that action decides what happens to
 * the popup and the event.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// A Xamarin.Forms code-behind class to display the ShowTroubleshootingMessageView xaml Content.
    /// </summary>
    [XamlFilePath("Views/Dialogs/ShowTroubleshootingMessageView.xaml")]
    public partial class ShowTroubleshootingMessageView : PopupPage
    {
        #region Properties
        /// <summary>
        /// Gets the DataContext object for this page.
        /// </summary>
        public ShowTroubleshootingMessageViewModel ViewModel
        {
            // Null until a ShowTroubleshootingMessageViewModel is bound.
            get { return BindingContext as ShowTroubleshootingMessageViewModel; }
        }

        #endregion

        #region Contructor
        /// <summary>
        /// Initialize the Page.
        /// </summary>
        public ShowTroubleshootingMessageView()
        {
            InitializeComponent();
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion

        #region Events
        /// <summary>
        /// Event called when binding context updated.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Columns 1 and 2 hold the negative and positive buttons, and column 0 is zeroed only
            // when both are shown. For example, with only the positive button visible, column 1
            // goes to 0 while columns 0 and 2 keep their widths.
            if (ViewModel != null)
            {
                // Update the buttons visibility
                if (!ViewModel.IsNegativeButtonVisible) { buttonsGrid.ColumnDefinitions[1].Width = 0; }
                if (!ViewModel.IsPositiveButtonVisible) { buttonsGrid.ColumnDefinitions[2].Width = 0; }
                if (ViewModel.IsNegativeButtonVisible && ViewModel.IsPositiveButtonVisible) { buttonsGrid.ColumnDefinitions[0].Width = 0; }
            }
        }


        /// <summary>
        /// Invoked when the positive button is clicked.
        /// </summary>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // An action runs only when the array exists, has at least one entry and slot 0 is
            // non-null. For example, actions {null, retry} leave the positive button on the
            // default path.
            if (ViewModel.DialogSettings.ButtonsActions != null && ViewModel.DialogSettings.ButtonsActions.Length >= 1 && ViewModel.DialogSettings.ButtonsActions[0] != null) { ViewModel.DialogSettings.ButtonsActions[0](); }
            else
            {
                // Default path: remove the popup if it is still shown, then set the event so the
                // waiter resumes.
                if (PopupNavigation.Instance.PopupStack.Contains(this)) { await PopupNavigation.Instance.RemovePageAsync(this, true); }
                ViewModel?.ManualResetEvent?.Set();
            }
        }

        /// <summary>
        /// Invoked when the negative button is clicked.
        /// </summary>
        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // Needs at least two entries. A one-element array customizes only the positive button
            // and leaves this one on the default close-and-signal path.
            if (ViewModel.DialogSettings.ButtonsActions != null && ViewModel.DialogSettings.ButtonsActions.Length >= 2 && ViewModel.DialogSettings.ButtonsActions[1] != null) { ViewModel.DialogSettings.ButtonsActions[1](); }
            else
            {
                if (PopupNavigation.Instance.PopupStack.Contains(this)) { await PopupNavigation.Instance.RemovePageAsync(this, true); }
                ViewModel?.ManualResetEvent?.Set();
            }
        }
        #endregion
    }
}
