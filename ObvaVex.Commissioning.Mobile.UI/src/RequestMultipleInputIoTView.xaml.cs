using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// Class that represents request multiple input dialogs.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestMultipleInputIoTView : PopupPage
    {
        /// <summary>
        /// Gets the bindingcontext of the <see cref="RequestMultipleInputIoTViewModel"/>.
        /// </summary>
        RequestMultipleInputIoTViewModel ViewModel => BindingContext as RequestMultipleInputIoTViewModel;

        /// <summary>
        /// Initialises a new RequestMultipleInputIoTView.
        /// </summary>
        public RequestMultipleInputIoTView()
        {
            // Initialises the visual elements.
            InitializeComponent();

            // Limits the width of the dialog to the maximum dialog width on big screens (and based on the size of the screen on smaller ones).
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        /// <summary>
        /// Method that is called when the positive button is clicked and closes the popup.
        /// </summary>
        /// <param name="sender">The sender of the event. In this case it is the positive button.</param>
        /// <param name="e">The event arguments.</param>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.ResultList();
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Method that is called when the negative button is clicked and closes the popup.
        /// </summary>
        /// <param name="sender">The sender of the event. In this case it is the negative button.</param>
        /// <param name="e">The event arguments.</param>
        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            ViewModel.Result = null;
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            ViewModel?.ManualResetEvent?.Set();
        }
    }
}
