/*
 * Holds the text and button labels for a troubleshooting dialog. Cause and suggestion come from
 * the dialog settings, and each has a visibility flag that is false when its text is null or
 * blank. Button labels are chosen once, in the constructor, from the settings' button set; a
 * button whose label stays null or blank is hidden. The ManualResetEvent given to the constructor
 * is only stored here.
 */
using System.Threading;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels {

    public class ShowTroubleshootingMessageViewModel : NotificableEntity
    {
        #region Properties

        public DialogTroubleshootingSettings DialogSettings { get; }

        public ManualResetEvent ManualResetEvent { get; set; }

        public string CauseTitle => ApplicaStrings.TroubleshootingCause;

        public string SuggestionTitle => ApplicaStrings.TroubleshootingSuggestion;

        public string CauseMessage => DialogSettings?.CauseMessage;

        public bool IsCauseMessageVisible => !string.IsNullOrWhiteSpace(CauseMessage);

        public string SuggestionMessage => DialogSettings?.SuggestionMessage;

        public bool IsSuggestionMessageVisible => !string.IsNullOrWhiteSpace(SuggestionMessage);

        public string PositiveButtonText { get; set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; }

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        #endregion Properties

        #region Constructors

        public ShowTroubleshootingMessageViewModel(DialogTroubleshootingSettings settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;
            // settings must not be null, because Buttons is read from it directly.
            SetButtonsText(settings.Buttons);
        }

        #endregion Constructors

        #region Methods

        protected void SetButtonsText(DialogButton buttons, string[] buttonsTexts = null)
        {
            switch (buttons)
            {
                case DialogButton.OkCancel:
                    PositiveButtonText = ApplicaStrings.Ok;
                    NegativeButtonText = ApplicaStrings.Cancel;
                    break;
                // Every Yes/No variant gets the same two labels; no text is set for a cancel or
                // don't-ask-again choice.
                case DialogButton.YesNoCancel:
                case DialogButton.YesNo:
                case DialogButton.DontAskAgainYesNo:
                    PositiveButtonText = ApplicaStrings.Yes;
                    NegativeButtonText = ApplicaStrings.No;
                    break;
                case DialogButton.OkHelp:
                    PositiveButtonText = ApplicaStrings.Ok;
                    NegativeButtonText = ApplicaStrings.Help;
                    break;
                // The constructor passes no texts, so from there Custom always ends in the Ok
                // branch.
                case DialogButton.Custom:
                    if (buttonsTexts != null)
                    {
                        // One text sets only the positive label, so ["Retry"] shows Retry with no
                        // negative button; an empty array sets neither.
                        if (buttonsTexts.Length >= 1) PositiveButtonText = buttonsTexts[0];
                        if (buttonsTexts.Length >= 2)
                        {
                            NegativeButtonText = buttonsTexts[1];
                            break;
                        }
                    }
                    else
                    {
                        PositiveButtonText = ApplicaStrings.Ok;
                    }
                    break;

                // Any other button set shows only Ok and leaves the negative label null, so that
                // button is hidden.
                default:
                    PositiveButtonText = ApplicaStrings.Ok;
                    break;
            }
        }

        #endregion Methods
    }
}
