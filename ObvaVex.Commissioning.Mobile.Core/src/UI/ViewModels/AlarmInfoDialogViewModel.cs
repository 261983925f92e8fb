/*
 * Wraps an AlarmInfoModel for display and turns blank or missing fields into fallbacks. Every
 * property uses null-conditional access, so a null model yields empty text, placeholder dates and
 * a hidden element instead of an exception.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using System.Threading;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class AlarmInfoDialogViewModel : NotificableEntity
    {
        public AlarmInfoModel AlarmInfo { get; }
        public ManualResetEvent ManualResetEvent { get; }

        /// <summary>
        /// Name wins, then code, then empty. For example, a blank name with code "E1" gives "E1",
        /// and a blank name and blank code give an empty string.
        /// </summary>
        public string Title => string.IsNullOrWhiteSpace(AlarmInfo?.AlarmName) ? string.IsNullOrWhiteSpace(AlarmInfo?.AlarmCode) ? string.Empty : AlarmInfo?.AlarmCode : AlarmInfo?.AlarmName;
        public string Description => AlarmInfo?.Description ?? string.Empty;

        public string DateTimeStartText => string.IsNullOrWhiteSpace(AlarmInfo?.DateTimeStartText) ? "- - -" : AlarmInfo?.DateTimeStartText;
        public string DateTimeEndText => string.IsNullOrWhiteSpace(AlarmInfo?.DateTimeEndText) ? "- - -" : AlarmInfo?.DateTimeEndText;

        /// <summary>
        /// A null model makes the null-coalescing fallback apply, so the element is hidden. An
        /// inactive alarm also gives true.
        /// </summary>
        public bool HideElement => !AlarmInfo?.IsActive ?? true;

        public string PositiveButtonText => ApplicaStrings.Ok;
        public string NegativeButtonText => ApplicaStrings.Help;
        /// <summary>
        /// The Help button appears only when there is troubleshooting text to show.
        /// </summary>
        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(TroubleshootingMessage);
        /// <summary>
        /// Unlike Description, this has no fallback and can return null.
        /// </summary>
        public string TroubleshootingMessage => AlarmInfo?.TroubleshootingMessage;

        public AlarmInfoDialogViewModel(AlarmInfoModel alarmInfo, ManualResetEvent manualResetEvent)
        {
            AlarmInfo = alarmInfo;
            ManualResetEvent = manualResetEvent;
        }
    }
}
