/*
 * Chooses the texts for a date-setting notice in one of two modes, fixed at construction. In
 * normal mode it shows two message lines and a No button. In warning-only mode it shows a single
 * warning line, and the No button reads as the don't-show-this-message text instead. Title comes
 * from DialogConfirmSettings, and Result is a plain property not set here.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowSetDateNotifyViewModel : NotificableEntity
    {
        private string message;

        private string message2;

        public DialogConfirmSettings DialogSettings { get; }

        public ManualResetEvent ManualResetEvent { get; set; }

        public bool WarningOnly { get; set; }

        public string Title => DialogSettings?.Title ?? string.Empty;

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        public string Message2
        {
            get => message2;
            set => SetProperty(ref message2, value);
        }

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public bool IsMessageVisible2 => !string.IsNullOrWhiteSpace(Message2);

        public string RemindMeLater => ApplicaStrings.RemindMeLater.ToUpper();

        public string Yes => ApplicaStrings.Yes.ToUpper();

        /// <summary>
        /// A plain property that the constructor sets once to one of two upper-cased captions.
        /// </summary>
        public string No { get; set; }

        private int noButtonTextHeight;
        public int NoButtonTextHeight
        {
            get => noButtonTextHeight;
            set => SetProperty(ref noButtonTextHeight, value);
        }

        public DialogResult Result { get; set; }

        public ShowSetDateNotifyViewModel(DialogConfirmSettings settings, ManualResetEvent manualResetEvent, bool warningOnly = false)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;
            WarningOnly = warningOnly;

            // Warning mode empties Message2, so IsMessageVisible2 is false and only one line
            // shows. The No button text height is 40 here, against 30 otherwise.
            if (warningOnly)
            {
                // Missing resources fall back to empty text, which hides the matching line instead
                // of leaving it null.
                Message = ApplicaStrings.SetDateNotifyMessageWarning ?? string.Empty;
                Message2 = string.Empty;
                No = ApplicaStrings.DontShowThisMessage.ToUpper();
                NoButtonTextHeight = 40;
            }
            else
            {
                Message = ApplicaStrings.SetDateNotifyMessage1 ?? string.Empty;
                Message2 = ApplicaStrings.SetDateNotifyMessage2 ?? string.Empty;
                No = ApplicaStrings.No.ToUpper();
                NoButtonTextHeight = 30;
            }
        }
    }
}
