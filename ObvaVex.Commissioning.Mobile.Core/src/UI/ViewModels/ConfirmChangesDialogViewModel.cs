/*
 * Models a confirmation dialog that shows a title, two subtitled string lists and up to two
 * buttons. The constructor replaces null text with empty strings and null lists with empty lists,
 * then maps the DialogButton choice to button captions. Each button's visibility follows from
 * whether its caption is non-blank. Result is a nullable slot for the dialog's outcome, and the
 * ManualResetEvent is held for the caller. Neither is set or signalled in this class.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using System.Collections.Generic;
using System.Threading;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ConfirmChangesDialogViewModel : NotificableEntity
    {
        public string Title { get; set; }
        public string Subtitle1 { get; set; }
        public string Subtitle2 { get; set; }
        public IEnumerable<string> Elements1 { get; set; }
        public IEnumerable<string> Elements2 { get; set; }
        public ManualResetEvent ManualResetEvent { get; set; }
        /// <summary>
        /// Null means no answer has been recorded.
        /// </summary>
        public bool? Result { get; set; }

        public string PositiveButtonText { get; set; }
        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; }
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public ConfirmChangesDialogViewModel(string title, string subtitle1, string subtitle2, IEnumerable<string> elements1, IEnumerable<string> elements2, DialogButton dialogButton, ManualResetEvent manualResetEvent)
        {
            Title = title ?? string.Empty;
            Subtitle1 = subtitle1 ?? string.Empty;
            Subtitle2 = subtitle2 ?? string.Empty;
            Elements1 = elements1 ?? new List<string>();
            Elements2 = elements2 ?? new List<string>();
            ManualResetEvent = manualResetEvent;
            SetButtonsText(dialogButton);
        }

        /// <summary>
        /// In the default branch NegativeButtonText is never assigned, so it stays null and the
        /// negative button is hidden. Only a single OK button is shown in that case.
        /// </summary>
        private void SetButtonsText(DialogButton buttons)
        {
            switch (buttons)
            {
                case DialogButton.OkCancel:
                    PositiveButtonText = ApplicaStrings.Ok;
                    NegativeButtonText = ApplicaStrings.Cancel;
                    break;
                // The three-way and to-all variants get the same Yes/No captions as YesNo, and no
                // third button caption is produced.
                case DialogButton.YesNo:
                case DialogButton.YesNoCancel:
                case DialogButton.YesNoToAll:
                    PositiveButtonText = ApplicaStrings.Yes;
                    NegativeButtonText = ApplicaStrings.No;
                    break;
                default:
                    PositiveButtonText = ApplicaStrings.Ok;
                    break;
            }
        }
    }
}
