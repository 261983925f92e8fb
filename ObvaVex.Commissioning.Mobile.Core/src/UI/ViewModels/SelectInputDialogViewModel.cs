/*
 * Builds the item list for a selection dialog from DialogInputSettings and filters it by the text
 * typed into Filter. Values is recomputed on every read: each source item is wrapped in a new
 * CustomItem that renders it through the settings' DisplayValue. Setting Filter raises a change
 * for Values so the bound list refreshes.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class CustomItem<T>
    {
        public T Item { get; set; }

        public Func<T, string> DisplayValueFunc { get; set; }

        public Func<T, bool> IsEnabledFunc { get; set; }

        /// <summary>
        /// A null Item shows as empty text, and without a DisplayValueFunc the item's ToString is
        /// used.
        /// </summary>
        public string Value => Item != null ? (DisplayValueFunc != null ? DisplayValueFunc(Item) : Item?.ToString()) : string.Empty;

        public bool IsEnabled => IsEnabledFunc == null ? true : IsEnabledFunc(Item);
    }


    public class SelectInputDialogViewModel<T> : NotificableEntity
    {
        private string filter = string.Empty;

        private DialogInputSettings<T> DialogSettings { get; }

        public ManualResetEvent ManualResetEvent { get; set; }

        /// <summary>
        /// Title falls back to Message when the settings have no Title, and Message is then empty
        /// so the same text is not shown twice. A Title of "" is not null, so it stays "" and both
        /// texts are hidden.
        /// </summary>
        public string Title => DialogSettings?.Title ?? DialogSettings?.Message ?? string.Empty;

        public bool IsTitleVisible => !string.IsNullOrWhiteSpace(Title);

        public string Message => !string.IsNullOrWhiteSpace(DialogSettings?.Title) ? (DialogSettings?.Message ?? string.Empty) : string.Empty;

        public bool IsMessageVisible => !string.IsNullOrWhiteSpace(Message);

        public string Filter
        {
            get => this.filter;
            set
            {
                this.filter = value;
                this.OnPropertyChanged(nameof(Values));
            }
        }

        public bool IsFilterVisible => DialogSettings?.ShowSearch ?? false;

        public string Placeholder => ApplicaStrings.TypeToSearch;

        public string Ok => ApplicaStrings.Ok;

        public string Cancel => ApplicaStrings.Cancel;

        public bool MultiSelect { get; set; }

        /// <summary>
        /// Matching is a case-insensitive substring test, so "cab" matches "Cabinet", and a blank
        /// Filter keeps every item. IsEnabledFunc is not set, so every item built here reports
        /// enabled.
        /// </summary>
        public IList<CustomItem<T>> Values => DialogSettings.Values?.Select(i => new CustomItem<T> { Item = i, DisplayValueFunc = DialogSettings?.DisplayValue}).Where(i => i.Value.ToLower().Contains(this.Filter?.ToLower() ?? string.Empty) || string.IsNullOrWhiteSpace(Filter))?.ToList() ?? new List<CustomItem<T>>();

        public string NegativeButtonText { get; set; }

        public bool IsNegativeButtonVisible => !string.IsNullOrWhiteSpace(NegativeButtonText);

        public SelectInputDialogViewModel(DialogInputSettings<T> settings, ManualResetEvent manualResetEvent)
        {
            DialogSettings = settings;
            ManualResetEvent = manualResetEvent;
            MultiSelect = settings.MultiSelect;

            NegativeButtonText = settings.NegativeTextButton ?? ApplicaStrings.Cancel;
        }
    }
}
