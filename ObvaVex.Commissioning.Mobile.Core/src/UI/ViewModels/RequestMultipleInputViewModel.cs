/*
 * Presents several input entries in a dialog and validates them before collecting their values.
 * Each EntryInputData is wrapped in an EntryInputDataViewModel, which reads its fields, writes
 * DefaultValue back to it and adds an ErrorString the view can show. ResultList runs each entry's
 * Validation, stores the returned message as that entry's error, and fills Result only with the
 * values that passed.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.ViewModels;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class RequestMultipleInputViewModel : NotificableEntity
    {
        public ManualResetEvent ManualResetEvent { get; set; }

        public CancellationToken? Token { get; set; }

        public string Title { get; set; }

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message { get; set; }

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        private List<EntryInputDataViewModel> values;
        public List<EntryInputDataViewModel> Values
        {
            get { return values ?? new List<EntryInputDataViewModel>(); }
            set => SetProperty(ref values, value);
        }

        public List<string> Result { get; set; }

        public string PositiveButtonText { get; set; } = ApplicaStrings.Ok;

        public bool IsPositiveButtonVisible => !string.IsNullOrWhiteSpace(PositiveButtonText);

        public string NegativeButtonText { get; set; } = ApplicaStrings.Cancel;

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public class EntryInputDataViewModel : BaseViewModel
        {
            private string errorString;

            private EntryInputData DTO { get; set; }

            public string Message => DTO.Message;

            public string Placeholder => DTO.Placeholder;

            public string DefaultValue { get => DTO.DefaultValue; set => DTO.DefaultValue = value; }

            public bool IsReadOnly => DTO.IsReadOnly;

            public Func<string, string> Validation => DTO.Validation;

            public DialogInputType DialogInputType => DTO.DialogInputType;

            /// <summary>
            /// An entry counts as failing when its error text has non-whitespace content, so a
            /// validator signals success by returning null or blanks.
            /// </summary>
            public bool HasError => !string.IsNullOrWhiteSpace(ErrorString);

            public string ErrorString
            {
                get => errorString;
                set
                {
                    SetProperty(ref errorString, value);
                    // HasError is derived from ErrorString and has no setter of its own, so its
                    // change is announced here after every change to ErrorString.
                    OnPropertyChanged(nameof(HasError));
                }
            }

            public EntryInputDataViewModel(EntryInputData dto)
            {
                DTO = dto;
            }
        }

        public RequestMultipleInputViewModel(string message, string title, List<EntryInputData> entryInputDatas, ManualResetEvent manualResetEvent)
        {
            Result = new List<string>();

            Title = title;
            Message = message;
            Values = entryInputDatas.Select(e => new EntryInputDataViewModel(e)).ToList();
            ManualResetEvent = manualResetEvent;
        }

        /// <summary>
        /// Returns true only when no entry has an error. Failing entries are skipped, so Result can
        /// be shorter than Values and its indices may not match: with three entries where the
        /// second fails, Result holds the first and third values and the method returns false.
        /// </summary>
        public bool ResultList()
        {
            bool result = true;

            // Cleared first, so repeated calls rebuild Result instead of appending to it.
            Result.Clear();
            foreach (EntryInputDataViewModel item in Values)
            {
                // An entry without a Validation keeps whatever ErrorString it already had.
                if (item.Validation != null)
                {
                    item.ErrorString = item.Validation(item.DefaultValue);
                }

                if (item.HasError)
                {
                    result = false;
                    continue;
                }

                Result.Add(item.DefaultValue);
            }

            return result;
        }
    }
}
