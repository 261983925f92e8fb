/*
 * Shows a popup where the user picks an extent type and enters minimum and maximum limits. Edits
 * to the entries and changes to their binding context rerun validation, which writes a message
 * into the view model's Error. The positive button does nothing while the view model reports an
 * error; otherwise it builds an Extent result. The negative button clears the result. Both buttons
 * close the popup and then set the view model's reset event, so a waiting caller can read Result.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class CustomLimitsDialogView : PopupPage
    {
        #region Fields
        /// <summary>
        /// Null when BindingContext is unset or of another type, so every method checks it first.
        /// </summary>
        private CustomLimitsDialogViewModel ViewModel => BindingContext as CustomLimitsDialogViewModel;
        #endregion

        #region Constructors

        public CustomLimitsDialogView()
        {
            InitializeComponent();
            // The dialog keeps its maximum width but shrinks to the main page's width on narrow
            // screens.
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks stop at the first failure, so only one message is set; for example, "5" and "5"
        /// both parse but fail the strict less-than check, so equal limits are rejected.
        /// </summary>
        public void CheckForErrors()
        {

            if (ViewModel == null)
                return;
            else if (string.IsNullOrWhiteSpace(ViewModel.MinVal) || string.IsNullOrWhiteSpace(ViewModel.MaxVal))
            {
                ViewModel.Error = ApplicaStrings.BothValuesError;
                return;
            }
            else if (!double.TryParse(ViewModel.MinVal, out var minVal))
            {
                ViewModel.Error = ApplicaStrings.MinValueError;
                return;
            }
            else if (!double.TryParse(ViewModel.MaxVal, out var maxVal))
            {
                ViewModel.Error = ApplicaStrings.MaxValueError;
                return;
            }
            else if (!(minVal < maxVal))
            {
                ViewModel.Error = ApplicaStrings.MinLesserMaxError;
                return;
            }

            ViewModel.Error = string.Empty;
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.ShowError)
                    //User cannot proceed is there are errors on the dialog
                    return;

                // A value that does not parse becomes null in the tuple instead of throwing.
                ViewModel.Result = new Extent()
                {
                    Type = ViewModel.IsAutomaticSelected ? ExtentType.Auto :
                        ViewModel.IsManualSelected ? ExtentType.Manual : ExtentType.Default,
                    Extents = (
                        double.TryParse(ViewModel.MinVal, out var minVal) ? minVal : (double?)null,
                        double.TryParse(ViewModel.MaxVal, out var maxVal) ? maxVal : (double?)null)
                };
            }

            // Removal happens only if the page is still on the popup stack.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            // Signalled after the popup is removed, so the waiting code resumes once the dialog is
            // gone.
            ViewModel?.ManualResetEvent?.Set();
        }

        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // A null Result marks the dialog as closed without a value.
            if (ViewModel != null)
                ViewModel.Result = null;

            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            ViewModel?.ManualResetEvent?.Set();
        }

        #endregion

        #region EventHandling

        private void NoBorderEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckForErrors();
        }

        private void NoBorderEntry_BindingContextChanged(object sender, EventArgs e)
        {
            // Also validates values that are already present when the entry is bound, before any
            // typing.
            CheckForErrors();
        }

        #endregion
    }
}
