/*
 * Shows alarm information in a popup. The negative button opens a troubleshooting message and logs
 * an analytics event, while this popup stays open. The positive button closes the popup and then
 * signals the view model's ManualResetEvent, releasing any thread waiting on it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Services.Contracts;
using ObvaVex.Components.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class AlarmInfoDialogView : PopupPage
    {
        #region Public Properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        public AlarmInfoDialogViewModel ViewModel => BindingContext as AlarmInfoDialogViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmInfoDialogView"/> class.
        /// </summary>
        public AlarmInfoDialogView()
        {
            InitializeComponent();
            // Uses the page width, capped at UIConstants.DIALOGS_MAX_WIDTH.
            Dialog.WidthRequest = Math.Min(Xamarin.Forms.Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        #endregion

        #region Private Methods

        private void NegativeButton_Clicked(object sender, EventArgs e)
        {
            // The work runs on a thread-pool thread and is not awaited, so the click handler
            // returns at once, and exceptions thrown inside are not observed here.
            _ = Task.Run(() =>
            {
                IoC.Instance.Resolve<IDialogService>().ShowMessage(new DialogMessageSettings(ViewModel.TroubleshootingMessage, ApplicaStrings.Troubleshooting, DialogMessageType.Information, DialogButton.OK));
                // The null-conditional call skips logging when no analytics service resolves.
                IoC.Instance.Resolve<IFirebaseAnalyticsService>()?.LogEvent("Action_AlarmTroubleshooting");
            });
        }

        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // Removes the page only if it is still on the popup stack.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);

            ViewModel?.ManualResetEvent?.Set();
        }

        #endregion
    }
}
