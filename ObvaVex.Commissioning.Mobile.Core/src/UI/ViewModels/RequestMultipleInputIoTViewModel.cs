/*
 * Holds the text, icon source and entry list for a dialog that asks for several input values, and
 * gathers those values into Result on request. Entries are kept as the EntryInputData objects
 * passed in, with no validation. Result starts as an empty list so that ResultList can append to
 * it at once. The visibility flags hide the title, message, label and icon when their text is null
 * or whitespace.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System.Collections.Generic;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestMultipleInputIoTViewModel : NotificableEntity
    {
        public ManualResetEvent ManualResetEvent { get; set; }

        public CancellationToken? Token { get; set; }

        public string Title { get; set; }

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public string Label { get; set; }

        public bool IsLabelVisible => !string.IsNullOrWhiteSpace(Label);

        public string Source { get; set; }

        public bool IsSourceVisible => !string.IsNullOrWhiteSpace(Source);

        private List<EntryInputData> values;
        public List<EntryInputData> Values
        {
            // When no list was given, reads return a fresh empty list, so ResultList then adds
            // nothing.
            get { return values ?? new List<EntryInputData>(); }
            set => SetProperty(ref values, value);
        }

        public List<string> Result { get; set; }

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public RequestMultipleInputIoTViewModel(string message, string title, string label, string sourceIcon, List<EntryInputData> entryInputDatas, ManualResetEvent manualResetEvent)
        {
            Result = new List<string>();

            Title = title;
            Message = message;
            Label = label;
            Source = sourceIcon;
            Values = entryInputDatas;
            ManualResetEvent = manualResetEvent;
        }

        /// <summary>
        /// Appends every entry's DefaultValue in list order without clearing Result first, so two
        /// entries collected twice leave four items.
        /// </summary>
        public void ResultList()
        {
            foreach (EntryInputData item in Values)
            {
                Result.Add(item.DefaultValue);
            }
        }
    }
}
