/*
 * Prepares a message dialog. The title and message come from DialogMessageSettings, and
 * SetButtonsText turns the requested DialogButton layout into positive and negative captions from
 * the string resources. A button whose caption stays null or blank is hidden through its
 * visibility flag. The settings must not be null, because the constructor reads Buttons and
 * ButtonsTexts from them directly.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowMessageViewModel : NotificableEntity
    {
        public DialogMessageSettings DialogSettings { get; }

        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title => DialogSettings?.Title ?? string.Empty;

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => DialogSettings?.Message ?? string.Empty;

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public string PositiveButtonText { get;  set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; }

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public DialogResult Result { get; set; }

        public ShowMessageViewModel(DialogMessageSettings settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;
            SetButtonsText(settings.Buttons, settings.ButtonsTexts);
        }

        /// <summary>
        /// Neither caption is cleared first, so when a subclass calls this again, a case that sets
        /// only the positive text leaves any earlier negative text in place.
        /// </summary>
        protected void SetButtonsText(DialogButton buttons, string[] buttonsTexts = null)
        {
            switch (buttons)
            {
                case DialogButton.OkCancel:
                    PositiveButtonText = ApplicaStrings.Ok;
                    NegativeButtonText = ApplicaStrings.Cancel;
                    break;
                case DialogButton.YesNo:
                // YesNoCancel gets the same two captions as YesNo, and no third caption is set.
                case DialogButton.YesNoCancel:
                    PositiveButtonText = ApplicaStrings.Yes;
                    NegativeButtonText = ApplicaStrings.No;
                    break;
                case DialogButton.RetryCancel:
                    PositiveButtonText = ApplicaStrings.Retry;
                    NegativeButtonText = ApplicaStrings.Cancel;
                    break;
                case DialogButton.OkHelp:
                    PositiveButtonText = ApplicaStrings.Ok;
                    NegativeButtonText = ApplicaStrings.Help;
                    break;
                case DialogButton.Custom:
                    // With no texts, only the positive button gets a caption. An empty array sets
                    // neither caption, and a one-element array sets only the positive one, so
                    // {"Apply"} gives an Apply button alone.
                    if (buttonsTexts == null)
                    {
                        PositiveButtonText = ApplicaStrings.Ok;
                        break;
                    }
                    else
                    {
                        if (buttonsTexts.Length >= 1)
                            PositiveButtonText = buttonsTexts[0];

                        if (buttonsTexts.Length >= 2)
                            NegativeButtonText = buttonsTexts[1];
                    }
                    break;
                // Any other layout shows just an Ok button.
                default:
                    PositiveButtonText = ApplicaStrings.Ok;
                    break;
            }
        }
    }
}
