using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// The view used to get a collection of checkbox from the user via a popup.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestMultipleCheckboxView : PopupPage
    {
        #region Properties

        private ViewModels.RequestMultipleCheckboxViewModel ViewModel
        {
            get => BindingContext as ViewModels.RequestMultipleCheckboxViewModel;
        }

        #endregion

        #region Publics

        /***************************************/
        /// <summary>
        /// <see cref="RequestMultipleCheckboxView"/> constructor.
        /// </summary>
        public RequestMultipleCheckboxView()
        {
            InitializeComponent();

            this.Dialog.WidthRequest = Math.Min(Xamarin.Forms.Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }
        #endregion

        #region Event handlers

        /***************************************/
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // Set the result to the view model
            this.ViewModel.Result = this.ViewModel.Values.ToDictionary(x => x.Text, x => x.IsChecked);
            // Remove the popup from the stack
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            // Continue the code runned on the thread
            this.ViewModel?.ManualResetEvent?.Set();
        }

        /***************************************/
        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // Set the result to the view model
            this.ViewModel.Result = null;
            // Remove the popup from the stack
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);
            // Continue the code runned on the thread
            this.ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Handles a Tap gesture of all the chechboxes.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The object is the element
            ViewModels.RequestMultipleCheckboxViewModel.ElementRow element = (sender as Xamarin.Forms.VisualElement)?.BindingContext as ViewModels.RequestMultipleCheckboxViewModel.ElementRow;
            // Toggle the Checked state
            if (element != null)
                element.IsChecked = !element.IsChecked;
        }

        #endregion
    }
}
