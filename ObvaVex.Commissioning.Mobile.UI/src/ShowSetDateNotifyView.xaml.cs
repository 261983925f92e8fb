/*
 * Asks the user to confirm setting the device date and reports the choice back to a waiting
 * caller. Each button writes a DialogResult into the view model and then sets its
 * ManualResetEvent, so the caller can read Result once the event fires. Cancel and No close the
 * popup at once. Ok is gated twice: first on the workspace having finished its first monitoring,
 * then on a second confirmation popup from IPopupService. Only a confirmed Ok closes the dialog.
 * OnAppearing collapses the second grid row when the view model is warning-only.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// A Xamarin.Forms code-behind class to display the ShowSetDateNotifyView xaml Content.
    /// </summary>
    [XamlFilePath("Views/Dialogs/ShowSetDateNotifyView.xaml")]
    public partial class ShowSetDateNotifyView : PopupPage
    {
        #region Properties
        /// <summary>
        /// Gets the DataContext object for this page.
        /// </summary>
        public ShowSetDateNotifyViewModel ViewModel
        {
            // Null until a ShowSetDateNotifyViewModel is bound. The click handlers then skip
            // writing Result and setting the event.
            get { return BindingContext as ShowSetDateNotifyViewModel; }
        }

        #endregion

        #region Contructor
        /// <summary>
        /// Initialize the Page.
        /// </summary>
        public ShowSetDateNotifyView()
        {
            InitializeComponent();
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion

        #region Events

        /// <summary>
        /// Event when the view has appeared.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The ?? binds tighter than ?:, so a null view model counts as not warning-only and
            // the row keeps its height of 30. WarningOnly set to true collapses the row to 0.
            ContainerGrid.RowDefinitions[1].Height = ViewModel?.WarningOnly ?? false ? 0 : 30;
        }

        /// <summary>
        /// Invoked when the cancel button is clicked.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // The popup closes first. Result is written and the event is set only when a view
            // model is bound.
            if (PopupNavigation.Instance.PopupStack.Contains(this)) { await PopupNavigation.Instance.RemovePageAsync(this, true); }
            if (ViewModel != null)
            {
                ViewModel.Result = ObvaVex.Components.Services.DialogResult.Cancel;
                ViewModel.ManualResetEvent?.Set();
            }
        }

        /// <summary>
        /// Invoked when the negative button is clicked.
        /// </summary>
        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this)) { await PopupNavigation.Instance.RemovePageAsync(this, true); }
            if (ViewModel != null)
            {
                // Same sequence as cancel, but it reports No.
                ViewModel.Result = ObvaVex.Components.Services.DialogResult.No;
                ViewModel.ManualResetEvent?.Set();
            }
        }

        /// <summary>
        /// Invoked when the positive button is clicked.
        /// </summary>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (ViewModel != null)
            {
                // Until the first monitoring pass is done, the user only gets an informational Ok
                // message. The dialog stays open, with no Result written and no signal sent.
                if (!ObvaVex.Commissioning.Mobile.Services.MobileWorkspace.Current.FirstMonitoringCompleted)
                {
                    await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(new Components.Services.DialogMessageSettings(ApplicaStrings.InitializingParameters, Components.Services.DialogMessageType.Question,
                        Components.Services.DialogButton.OK));
                    return;
                }
                // A second Ok/Cancel popup shows the ConfirmMessage from the dialog settings. Any
                // answer other than Ok leaves this dialog open and the waiter still blocked.
                if (await ObvaVex.IoC.Instance.Resolve<IPopupService>().ShowMessage(new Components.Services.DialogMessageSettings(ViewModel?.DialogSettings.ConfirmMessage, Components.Services.DialogMessageType.Question,
                        Components.Services.DialogButton.OkCancel)) == Components.Services.DialogResult.Ok)
                {
                    // Here Result is written before the popup is removed, but the event is still
                    // set last, so the waiter resumes only after Result holds Ok.
                    ViewModel.Result = ObvaVex.Components.Services.DialogResult.Ok;
                    if (PopupNavigation.Instance.PopupStack.Contains(this)) { await PopupNavigation.Instance.RemovePageAsync(this, true); }
                    ViewModel.ManualResetEvent?.Set();
                }
            }
        }

        #endregion
    }
}
