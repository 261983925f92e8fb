/*
 * Shows a confirmation popup that stores the user's choice in ViewModel.Result. When the binding
 * context is set, it collapses columns of the button grid according to which buttons the view
 * model shows. Each button handler sets Result, closes the popup and then signals the view model's
 * ManualResetEvent, so any thread waiting on it reads Result only after it has been set.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class ConfirmChangesDialogView : PopupPage
    {
        #region Public Properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        ConfirmChangesDialogViewModel ViewModel => BindingContext as ConfirmChangesDialogViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmChangesDialogView"/> class.
        /// </summary>
        public ConfirmChangesDialogView()
        {
            InitializeComponent();
            Dialog.WidthRequest = Math.Min(Xamarin.Forms.Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion

        #region Protected Methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null or different context leaves the column widths unchanged.
            if (ViewModel != null)
            {
                // A hidden negative button collapses column 1 to zero width.
                if (!ViewModel.IsNegativeButtonVisible)
                    buttonsGrid.ColumnDefinitions[1].Width = new GridLength(0);

                // A hidden positive button collapses column 2 to zero width.
                if (!ViewModel.IsPositiveButtonVisible)
                    buttonsGrid.ColumnDefinitions[2].Width = new GridLength(0);

                // Column 0 is collapsed only when both buttons show. If only the positive button
                // is visible, columns 0 and 2 keep their widths and column 1 is zero.
                if (ViewModel.IsNegativeButtonVisible && ViewModel.IsPositiveButtonVisible)
                    buttonsGrid.ColumnDefinitions[0].Width = new GridLength(0);
            }
        }

        #endregion 

        #region Private Methods

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // Result is set before the event, so a released waiter sees true.
            if (ViewModel != null)
                ViewModel.Result = true;

            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);

            ViewModel?.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // Result is set before the event, so a released waiter sees false.
            if (ViewModel != null)
                ViewModel.Result = false;

            // Removes the page only if it is still on the popup stack.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);

            ViewModel?.ManualResetEvent?.Set();
        }

        #endregion
    }
}
