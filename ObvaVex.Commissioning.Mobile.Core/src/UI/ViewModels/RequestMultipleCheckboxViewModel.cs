/*
 * Wraps a set of labelled check states for a dialog. The constructor turns each dictionary entry
 * into an ElementRow whose Text and IsChecked can be bound and toggled, and keeps the title,
 * message, button captions and a ManualResetEvent alongside. Each Is...Visible flag is true only
 * when its text has non-whitespace content. Result, Token and the event are stored or exposed
 * here, but nothing in this class fills Result or signals the event.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestMultipleCheckboxViewModel : NotificableEntity
    {
        public ManualResetEvent ManualResetEvent { get; set; }

        public CancellationToken? Token { get; set; }

        public string Title { get; set; }

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        private List<ElementRow> values;
        public List<ElementRow> Values
        {
            // When the list is unset, a read returns a new empty list that is not stored, so
            // bindings never see null.
            get { return values ?? new List<ElementRow>(); }
            set => SetProperty(ref values, value);
        }

        public Dictionary<string, bool> Result { get; set; }

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public RequestMultipleCheckboxViewModel(string message, string title, Dictionary<string, bool> checkboxDatas, ManualResetEvent manualResetEvent)
        {
            Title = title;
            Message = message;

            // Rows follow the dictionary's enumeration order, so {"Fan": true} yields one row with
            // Text "Fan" and IsChecked true. A null dictionary makes Select throw.
            Values = checkboxDatas.Select(x => new ElementRow {Text = x.Key, IsChecked = x.Value }).ToList();
            ManualResetEvent = manualResetEvent;
        }

        public class ElementRow : NotificableEntity
        {
            private string text;
            public string Text
            {
                get { return text; }
                set => SetProperty(ref text, value);
            }

            private bool isChecked;
            public bool IsChecked
            {
                get { return isChecked; }
                set => SetProperty(ref isChecked, value);
            }
        }
    }
}
