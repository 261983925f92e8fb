using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    /// <summary>
    /// This dialog provides two buttons (negative and positive) and can be used for asking questions.
    /// </summary>
    [XamlFilePath("Views/Dialogs/ExportDialogView.xaml")]
    public partial class ExportDialogView : PopupPage
    {
        /// <summary>
        /// Gets the view model
        /// </summary>
        private ExportDialogViewModel ViewModel => BindingContext as ExportDialogViewModel;

        /// <summary>
        /// Creates a new popup dialog (using Xamarin binding).
        /// </summary>
        public ExportDialogView()
        {
            InitializeComponent();

            // The dialog width should not surpass the maximum width (the available width is chosen if it is lower than the maximum)
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        /// <summary>
        /// Executed when the positive button is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private async void PositiveButton_Clicked(object sender, EventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.Result = (ViewModel.Name, ViewModel.Elements.First(element => element.Selected).Type,
                    !ViewModel.ShowPeriod ? null : (ViewModel.Start.Date, ViewModel.End.Date.AddDays(1).AddSeconds(-1)));
            }

            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            this.ViewModel?.ManualResetEvent?.Set();
        }

        /// <summary>
        /// Executed when the negative button is clicked
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args</param>
        private async void NegativeButton_Clicked(object sender, EventArgs e)
        {
            if (this.ViewModel != null)
                this.ViewModel.Result = null;

            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            this.ViewModel?.ManualResetEvent?.Set();
        }
    }
}
