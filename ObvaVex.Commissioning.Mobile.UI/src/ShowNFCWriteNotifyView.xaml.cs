/*
 * Shows a popup that tells the user to write settings by NFC, and releases a waiting caller when
 * the popup is dismissed. The constructor caps the dialog width. Tapping a label flips the
 * checkbox that sits first in the label's parent grid. The positive button first takes the popup
 * off the Rg.Plugins.Popup stack and then sets the view model's ManualResetEvent, so any thread
 * waiting on that event continues.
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
    /// A Xamarin.Forms code-behind class to display the ShowNFCWriteNotifyView xaml Content.
    /// </summary>
    [XamlFilePath("Views/Dialogs/ShowNFCWriteNotifyView.xaml")]
    public partial class ShowNFCWriteNotifyView : PopupPage
    {
        #region Properties
        /// <summary>
        /// Gets the DataContext object for this page.
        /// </summary>
        public ShowNFCWriteNotifyViewModel ViewModel
        {
            // Null until a ShowNFCWriteNotifyViewModel is bound, which is why the click handler
            // reaches the event through null-conditional access.
            get { return BindingContext as ShowNFCWriteNotifyViewModel; }
        }

        #endregion

        #region Contructor
        /// <summary>
        /// Initialize the Page.
        /// </summary>
        public ShowNFCWriteNotifyView()
        {
            InitializeComponent();
            // Width is the smaller of the main page width and DIALOGS_MAX_WIDTH: a page 360 wide
            // with a cap of 400 gives 360. This needs Application.Current.MainPage to be set
            // before the dialog is built.
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion

        #region Events        
        /// <summary>
        /// Invoked when the inner label tap is recognized.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (((sender as Label)?.Parent as Grid)?.Children[0] as CheckBox).IsChecked = !(((sender as Label)?.Parent as Grid)?.Children[0] as CheckBox).IsChecked;
        }

        /// <summary>
        /// Invoked when the positive button is clicked.
        /// </summary>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // The Contains check means removal runs only while this popup is still on the stack,
            // for example not after an earlier dismissal.
            if (PopupNavigation.Instance.PopupStack.Contains(this)) { await PopupNavigation.Instance.RemovePageAsync(this, true); }
            // The event is set only after the popup is gone, so the waiter resumes with the dialog
            // closed. With no bound view model, nothing is signaled.
            ViewModel?.ManualResetEvent?.Set();
        }
        #endregion
    }
}
