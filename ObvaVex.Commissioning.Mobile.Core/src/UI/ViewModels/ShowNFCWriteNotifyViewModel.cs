/*
 * Supplies fixed resource texts, an image name and a checkbox caption for an NFC write notice.
 * Only IsChecked can change, and the event is just stored.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ShowNFCWriteNotifyViewModel : NotificableEntity
    {
        /// <summary>
        /// Prefixed to the two extra message lines so each reads as a dashed item: " - " followed
        /// by the resource text.
        /// </summary>
        private const string spacing = " - ";

        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title => ApplicaStrings.Attention;

        public string Message => ApplicaStrings.NFCWriteNotifyMessage;
        
        public string Message1 => spacing + ApplicaStrings.NFCWriteNotifyMessage1;

        public string Message2 => spacing + ApplicaStrings.NFCWriteNotifyMessage2;

        public string ImageSrc => "apply_changes_NFC.png";

        public string CheckboxText => ApplicaStrings.DontShowThisMessage;

        public bool IsChecked { get; set; }

        public string PositiveButtonText => ApplicaStrings.Ok;

        public ShowNFCWriteNotifyViewModel(ManualResetEvent manualResetEvent)
        {
            ManualResetEvent = manualResetEvent;
        }
    }
}
