/*
 * Holds the data of a dialog that shows a list of input entries, and turns the entries' current
 * default values into its Result when ResultList is called. The caller supplies the entries and a
 * ManualResetEvent; this class only stores the event and does not signal it.
 */
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestNewGatewayViewModel : NotificableEntity
    {

        public ManualResetEvent ManualResetEvent { get; set; }

        public CancellationToken? Token { get; set; }

        public string Title { get; set; }

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        private List<EntryInputData> values;
        public List<EntryInputData> Values
        {
            get
            {
                // A null list reads as a fresh empty list each time, so ResultList then yields an
                // empty result list rather than null.
                return values ?? new List<EntryInputData>();
            }
            set
            {
                SetProperty(ref values, value);
            }
        }

        public (List<string> results, bool fieldEditable)? Result { get; set; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = Resources.ApplicaStrings.Ok;
        public string NegativeButtonText { get; set; } = Resources.ApplicaStrings.Cancel;

        public RequestNewGatewayViewModel(string message, string title, List<EntryInputData> entryInputDatas, ManualResetEvent manualResetEvent)
        {
            this.Result = null;
            this.Title = title;
            this.Message = message;
            this.Values = entryInputDatas;
            this.ManualResetEvent = manualResetEvent;
        }

        public void ResultList(bool qr)
        {
            // One value is taken per entry, in entry order. With two entries the result holds two
            // strings, paired with the qr flag. Result stays null until this method is called.
            var results = this.Values?.Select(v => v.DefaultValue)?.ToList();
            this.Result = (results, qr);
        }
    }
}
