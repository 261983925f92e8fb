/*
 * Code-behind for a popup that edits a date-time parameter in two steps, one showing the date and
 * one showing the time, through a DateTimeParameterDialogViewModel bound as the page's binding
 * context. The Ok and Cancel handlers read the current button captions to tell which step is
 * showing, and they switch the step by flipping ShowDate and ShowTime and relabelling both
 * buttons. Only an Ok pressed while it reads Ok finishes: it calls SetVariableFromView, removes
 * the popup, signals the view model's reset event and awaits the optional OnOk callback.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class DateTimeParameterDialogView : PopupPage
    {
        public DateTimeParameterDialogViewModel ViewModel => BindingContext as DateTimeParameterDialogViewModel;

        private readonly double defaultLineSpacing = 1.5;
        public DateTimeParameterDialogView() : base()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
            DescriptionScroll.SizeChanged += (sender, e) => {
                // Caps the description at five lines, each counted as the font size plus 1.5 above
                // and below; at font size 14 that gives (14 + 3) * 5 = 85.
                var height = (Description.FontSize + defaultLineSpacing * 2)  * 5;
                // A shorter description keeps its own height instead of being padded to the cap.
                var calculatedHeight = Math.Min(Description.Height, height);
                DescriptionScroll.MinimumHeightRequest = calculatedHeight;
                DescriptionScroll.HeightRequest = calculatedHeight;
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel is not null)
            {
                // Editable dialogs collapse the first button column and read-only dialogs collapse
                // the second, so only one set of buttons takes space.
                if (ViewModel.IsNotReadOnly)
                    buttonsGrid.ColumnDefinitions[0].Width = 0;
                else
                    buttonsGrid.ColumnDefinitions[1].Width = 0;

                ForceLayout();
            }
        }

        private async void Ok_Clicked(object sender, EventArgs args)
        {
            // Any caption other than Ok means the date step is showing, so this press moves to the
            // time step instead of finishing.
            if (ViewModel.OkButtonText != ApplicaStrings.Ok)
            {
                ViewModel.ShowDate = false;
                ViewModel.ShowTime = true;

                ViewModel.CancelButtonText = ApplicaStrings.Back;
                ViewModel.OkButtonText = ApplicaStrings.Ok;
            }
            else
            {
                ViewModel.SetVariableFromView();
                // The stack check keeps RemovePageAsync from running for a popup that is no longer
                // on the stack, for example after a second tap.
                if (PopupNavigation.Instance.PopupStack.Contains(this))
                {
                    await PopupNavigation.Instance.RemovePageAsync(this);
                }
                // Set runs after the popup is gone and before OnOk, so anything waiting on the
                // reset event resumes with the dialog already closed.
                ViewModel?.ManualResetEvent?.Set();

                if (ViewModel.OnOk != null)
                {
                    await ViewModel.OnOk.Invoke();
                }
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs args)
        {
            // A caption other than Cancel (Back on the time step) returns to the date step and
            // restores the Next caption.
            if (ViewModel.CancelButtonText != ApplicaStrings.Cancel)
            {
                ViewModel.ShowDate = true;
                ViewModel.ShowTime = false;

                ViewModel.CancelButtonText = ApplicaStrings.Cancel;
                ViewModel.OkButtonText = ApplicaStrings.Next;
            }
            else
            {
                if (PopupNavigation.Instance.PopupStack.Contains(this))
                {
                    await PopupNavigation.Instance.RemovePageAsync(this);
                }
                ViewModel?.ManualResetEvent?.Set();
            }
        }

        private void Star_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsStarred = !ViewModel.IsStarred;
        }
    }
}
