/*
 * Code-behind for a popup that edits a duration through a DurationParameterDialogViewModel, with
 * separate entries for days, hours, minutes, seconds and milliseconds. Focusing an entry clears
 * its text. When the entry loses focus, a zero-padded string is written to the matching view model
 * property. That string comes from the typed number, or from the parameter's stored TIME in
 * milliseconds when the text is not a non-negative integer. Ok calls SetVariableFromView, removes
 * the popup, signals the reset event and awaits OnOk, while Cancel only removes the popup and
 * signals.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.UI.CustomControls;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObvaVex.Commissioning.Mobile.UI.Views
{
    public partial class DurationParameterDialogView : PopupPage
    {
        public DurationParameterDialogViewModel ViewModel => BindingContext as DurationParameterDialogViewModel;

        private readonly double defaultLineSpacing = 1.5;
        public DurationParameterDialogView() : base()
        {
            InitializeComponent();
            CloseWhenBackgroundIsClicked = false;
            Dialog.WidthRequest = Math.Min(Application.Current.MainPage.Width, UIConstants.DIALOGS_MAX_WIDTH);
            DescriptionScroll.SizeChanged += (sender, e) => {
                // Five lines of font size plus 1.5 spacing above and below; font size 12 gives (12
                // + 3) * 5 = 75.
                var height = (Description.FontSize + defaultLineSpacing * 2) * 5;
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
                if (ViewModel.IsNotReadOnly)
                    buttonsGrid.ColumnDefinitions[0].Width = 0;
                else
                    buttonsGrid.ColumnDefinitions[1].Width = 0;

                ForceLayout();
            }
        }

        private async void Ok_Clicked(object sender, EventArgs args)
        {
            // Unlike the date-time dialog, Ok finishes in a single step.
            ViewModel.SetVariableFromView();
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            ViewModel?.ManualResetEvent?.Set();

            if (ViewModel.OnOk != null)
            {
                await ViewModel.OnOk.Invoke();
            }
        }

        private async void Cancel_Clicked(object sender, EventArgs args)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
            ViewModel?.ManualResetEvent?.Set();
        }

        #region Value (Duration)
        private void ValueDuration_Unfocused(object sender, FocusEventArgs e)
        {
            // Fallback source for every field; a missing ValueUnion or TIME counts as zero, and
            // 90061001 ms splits into 1 day, 1 hour, 1 minute, 1 second and 1 ms.
            var value = TimeSpan.FromMilliseconds(ViewModel.Parameter.ValueUnion?.TIME ?? 0);

            var entry = sender as NoBorderEntry;
            // The sender is compared by reference against each entry to find which field lost
            // focus; a sender that matches none changes nothing.
            if (entry == ValueDay)
            {
                // Text emptied on focus fails TryParse, so leaving a field untouched restores its
                // stored component; the '-' check sends negative input to that fallback as well.
                if (ValueDay is not null && int.TryParse(ValueDay.Text, out var valueUnfocusedEntryDay) && !ValueDay.Text.Contains('-'))
                {
                    // Days are padded to three digits (7 becomes "007", 42 becomes "042"), and
                    // numbers of 1000 or more keep all their digits.
                    ViewModel.Day = $"{(valueUnfocusedEntryDay < 10 ? "00" : valueUnfocusedEntryDay < 100 ? "0" : "")}{valueUnfocusedEntryDay}";
                }
                else
                {
                    ViewModel.Day = $"{(value.Days < 10 ? "00" : value.Days < 100 ? "0" : "")}{value.Days}";
                }
            }
            else if (entry == ValueHour)
            {
                if (ValueHour is not null && int.TryParse(ValueHour.Text, out var valueUnfocusedEntryHour) && !ValueHour.Text.Contains('-'))
                {
                    // $"{0}" yields "0", so 5 becomes "05"; typed hours are not range-checked, so
                    // 75 stays "75".
                    ViewModel.Hour = $"{(valueUnfocusedEntryHour <= 9 ? $"{0}" : "")}{valueUnfocusedEntryHour}";
                }
                else
                {
                    // TimeSpan.Hours is always 0 to 23, so the fallback is always two digits.
                    ViewModel.Hour = $"{(value.Hours <= 9 ? $"{0}" : "")}{value.Hours}";
                }
            }
            else if (entry == ValueMinute)
            {
                if (ValueMinute is not null && int.TryParse(ValueMinute.Text, out var valueUnfocusedEntryMinute) && !ValueMinute.Text.Contains('-'))
                {
                    ViewModel.Minute = $"{(valueUnfocusedEntryMinute <= 9 ? $"{0}" : "")}{valueUnfocusedEntryMinute}";
                }
                else
                {
                    ViewModel.Minute = $"{(value.Minutes <= 9 ? $"{0}" : "")}{value.Minutes}";
                }
            }
            else if (entry == ValueSecond)
            {
                if (ValueSecond is not null && int.TryParse(ValueSecond.Text, out var valueUnfocusedEntrySecond) && !ValueSecond.Text.Contains('-'))
                {
                    ViewModel.Second = $"{(valueUnfocusedEntrySecond <= 9 ? $"{0}" : "")}{valueUnfocusedEntrySecond}";
                }
                else
                {
                    ViewModel.Second = $"{(value.Seconds <= 9 ? $"{0}" : "")}{value.Seconds}";
                }
            }
            else if (entry == ValueMillisecond)
            {
                if (ValueMillisecond is not null && int.TryParse(ValueMillisecond.Text, out var valueUnfocusedEntryMillisecond) && !ValueMillisecond.Text.Contains('-'))
                {
                    // Milliseconds are padded to three digits like days, so 5 becomes "005".
                    ViewModel.Millisecond = $"{(valueUnfocusedEntryMillisecond < 10 ? "00" : valueUnfocusedEntryMillisecond < 100 ? "0" : "")}{valueUnfocusedEntryMillisecond}";
                }
                else
                {
                    ViewModel.Millisecond = $"{(value.Milliseconds < 10 ? "00" : value.Milliseconds < 100 ? "0" : "")}{value.Milliseconds}";
                }
            }
        }

        private void ValueDuration_Focused(object sender, FocusEventArgs e)
        {
            // The entries are checked by IsFocused rather than by sender, and only the first
            // focused one in this order is cleared.
            if (ValueDay.IsFocused)
                ValueDay.Text = string.Empty;
            else if (ValueHour.IsFocused)
                ValueHour.Text = string.Empty;
            else if (ValueMinute.IsFocused)
                ValueMinute.Text = string.Empty;
            else if (ValueSecond.IsFocused)
                ValueSecond.Text = string.Empty;
            else if (ValueMillisecond.IsFocused)
                ValueMillisecond.Text = string.Empty;
        }

        #endregion Value (Duration)

        private void Star_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            ViewModel.IsStarred = !ViewModel.IsStarred;
        }
    }
}
