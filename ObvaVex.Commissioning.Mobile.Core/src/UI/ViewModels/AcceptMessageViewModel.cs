/*
 * Backs a checklist-style accept dialog. Each message provider becomes an element, and checking or
 * unchecking an element raises a change notification for the view model's IsChecked, which is true
 * only while every element is checked. The ManualResetEvent is only stored here for the code that
 * shows the dialog.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class AcceptMessageViewModel : NotificableEntity
    {
        public ManualResetEvent ManualResetEvent { get; set; }

        public string Title { get; }
        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);
        public List<AcceptDialodElement> Elements { get; }
        /// <summary>
        /// Enumerable.All on an empty list returns true, so a dialog built with no elements counts
        /// as fully checked.
        /// </summary>
        public bool IsChecked => Elements.All(e => e.IsChecked);

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

        public AcceptMessageViewModel(string title, List<Func<string>> elements, ManualResetEvent manualResetEvent)
        {
            Title = title ?? string.Empty;
            // A null elements list throws here. Each element gets a callback so that its toggle
            // re-notifies the parent's aggregate IsChecked.
            Elements = elements.Select(e => new AcceptDialodElement
            {
                MessageFunc = e,
                OnCheck = () => OnPropertyChanged(nameof(IsChecked))
            }).ToList();
            this.ManualResetEvent = manualResetEvent;
        }

        public class AcceptDialodElement : NotificableEntity
        {
            private bool isChecked;
            public bool IsChecked
            {
                get => isChecked;
                set
                {
                    // OnCheck runs only when SetProperty reports a change, so assigning the same
                    // value again does not re-notify the parent.
                    if (SetProperty(ref isChecked, value))
                    {
                        OnCheck?.Invoke();
                    }
                }
            }

            /// <summary>
            /// The provider is invoked on every read and the text is not cached, so the displayed
            /// message can differ between reads.
            /// </summary>
            public string Message => MessageFunc == null ? string.Empty : MessageFunc.Invoke();

            public Func<string> MessageFunc { get; set; }

            public Action OnCheck { get; set; }
        }
    }
}
