/*
 * The two buttons turn the DialogSettings button set into a DialogResult. Positive gives Yes for
 * the yes/no sets and Ok otherwise; negative gives No for those sets, Custom01 for Custom and
 * Cancel otherwise. Close stores the result, runs the matching entry of ButtonsActions (index 0
 * for positive, 1 for negative), pops the page and then sets ManualResetEvent.
 */
using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Components.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views.Popups
{
    /// <summary>
    /// A message with up to two buttons; the answer is the view model's <see cref="ShowMessageViewModel.Result"/>.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowMessageView : PopupPage
    {
        private ShowMessageViewModel ViewModel => BindingContext as ShowMessageViewModel;

        public ShowMessageView()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
        }

        private void PositiveButton_Clicked(object sender, EventArgs e)
        {
            // Missing settings fall to the default case, so the positive button then gives Ok.
            switch (ViewModel?.DialogSettings?.Buttons)
            {
                case DialogButton.YesNo:
                case DialogButton.YesNoCancel:
                case DialogButton.YesNoToAll:
                case DialogButton.NoYes:
                case DialogButton.DontAskAgainYesNo:
                    Close(DialogResult.Yes, 0);
                    break;
                default:
                    Close(DialogResult.Ok, 0);
                    break;
            }
        }

        private void NegativeButton_Clicked(object sender, EventArgs e)
        {
            switch (ViewModel?.DialogSettings?.Buttons)
            {
                case DialogButton.YesNo:
                case DialogButton.YesNoCancel:
                case DialogButton.YesNoToAll:
                case DialogButton.NoYes:
                case DialogButton.DontAskAgainYesNo:
                    Close(DialogResult.No, 1);
                    break;
                case DialogButton.Custom:
                    Close(DialogResult.Custom01, 1);
                    break;
                default:
                    Close(DialogResult.Cancel, 1);
                    break;
            }
        }

        private async void Close(DialogResult result, int button)
        {
            ShowMessageViewModel viewModel = ViewModel;
            // Without a bound view model nothing is stored, run or signalled, and the page stays
            // open.
            if (viewModel == null)
                return;

            viewModel.Result = result;
            // The action runs while the page is still shown and before the waiter is released. A
            // null array, an array too short or a null entry runs nothing; for example, a
            // one-entry array gives the negative button no action.
            Action[] actions = viewModel.DialogSettings?.ButtonsActions;
            if (actions != null && actions.Length > button)
                actions[button]?.Invoke();

            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this, true);

            viewModel.ManualResetEvent?.Set();
        }
    }
}
