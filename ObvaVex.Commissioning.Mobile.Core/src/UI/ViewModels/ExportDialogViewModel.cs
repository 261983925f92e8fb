/*
 * Prepares the state of an export dialog from an ExportRequest: a file name, an optional date
 * range cut to whole days, and one selectable entry per export type. The constructor fills
 * everything once. Afterwards the view edits Name, Start, End and the Selected flags through
 * properties that raise change notifications. Result and the ManualResetEvent are held for the
 * caller, and nothing here sets Result or signals the event.
 */
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Components.Entities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class ExportDialogViewModel : NotificableEntity
    {
        private string name;
        /// <summary>
        /// These backing fields are public, and writing them directly skips the change notification
        /// that the matching properties raise.
        /// </summary>
        public DateTime minDate;
        public DateTime maxDate;
        public DateTime start;
        public DateTime end;

        public string Name 
        {
            get
            {
                return name;
            }
            set
            {
                SetProperty(ref name, value);
            }
        }

        /// <summary>
        /// Each label is the localized word followed by a colon.
        /// </summary>
        public string NameLabelText => Resources.ApplicaStrings.Name + ":";

        public string FromLabelText => Resources.ApplicaStrings.From + ":";

        public string ToLabelText => Resources.ApplicaStrings.To + ":";

        public DateTime MinDate
        {
            get
            {
                return minDate;
            }
            set
            {
                SetProperty(ref minDate, value);
            }
        }

        public DateTime MaxDate
        {
            get
            {
                return maxDate;
            }
            set
            {
                SetProperty(ref maxDate, value);
            }
        }

        public DateTime Start
        {
            get
            {
                return start;
            }
            set
            {
                SetProperty(ref start, value);
            }
        }

        public DateTime End
        {
            get
            {
                return end;
            }
            set
            {
                SetProperty(ref end, value);
            }
        }

        public bool ShowEditName { get; set; }

        public bool ShowPeriod { get; set; }

        public ManualResetEvent ManualResetEvent { get; set; }

        public (string fileName, ExportType type, (DateTime start, DateTime end)? period)? Result { get; set; }

        public List<ExportTypeViewModel> Elements { get; }

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public string PositiveButtonText { get; set; } = Resources.ApplicaStrings.Ok;

        public string NegativeButtonText { get; set; } = Resources.ApplicaStrings.Cancel;

        public ExportDialogViewModel(ExportRequest request, ManualResetEvent manualResetEvent)
        {
            this.Name = request?.DefaultFileName;
            this.ManualResetEvent = manualResetEvent;
            this.Elements = new List<ExportTypeViewModel>();
            this.ShowEditName = request.AskForName;
            // Without a PeriodLimit the period picker is hidden and all four dates keep DateTime's
            // default value.
            this.ShowPeriod = request.PeriodLimit.HasValue;
            if (request.PeriodLimit.HasValue)
            {
                // Each bound is cut to midnight of its day. A limit ending at 17:45 therefore
                // reports MaxDate and End as 00:00 of that same day.
                this.MinDate = request.PeriodLimit.Value.Start.Date;
                this.MaxDate = request.PeriodLimit.Value.End.Date;
                // Start prefers DefaultStart, also cut to its date, and otherwise falls back to
                // the start of the limit. End always begins at the limit's end, so the default
                // range reaches as far as allowed.
                this.Start = request.DefaultStart?.Date ?? request.PeriodLimit.Value.Start.Date;
                this.End = request.PeriodLimit.Value.End.Date;
            }
            // Entries follow the order Enum.GetValues returns, which is by underlying value. None
            // is skipped by continue, and any other type without its own case gets a null title.
            foreach (var type in Enum.GetValues(typeof(ExportType)).Cast<ExportType>())
            {
                string title = null;
                switch (type)
                {
                    case ExportType.SendEmail:
                        title = Resources.ApplicaStrings.LogExportFeatureSendEmail;
                        break;
                    case ExportType.ShareWith:
                        title = Resources.ApplicaStrings.LogExportFeatureShareWith;
                        break;
                    case ExportType.None:
                        continue;
                }
                this.Elements.Add(new ExportTypeViewModel()
                {
                    Title = title,
                    Type = type
                });
            }
            // The first entry starts selected, so the list must hold at least one type besides
            // None or First throws. Nothing here clears the other flags when a different entry
            // becomes Selected.
            this.Elements.First().Selected = true;
        }

        public class ExportTypeViewModel : NotificableEntity
        {
            public string Title { get; set; }

            public ExportType Type { get; set; }

            private bool selected = false;
            public bool Selected
            {
                get
                {
                    return this.selected;
                }
                set
                {
                    SetProperty(ref this.selected, value);
                }
            }
        }
    }
}
