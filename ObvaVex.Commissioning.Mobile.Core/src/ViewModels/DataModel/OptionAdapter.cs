/*
 * One option row holding a key, a display name and a value, with an optional asynchronous click
 * handler and optional masking of the value.
 */
using System;
using System.Threading.Tasks;
using ObvaVex.Components.Entities;

namespace ObvaVex.Commissioning.Mobile.ViewModels.DataModel
{
    public class OptionAdapter : NotificableEntity
    {
        private string value;

        public string Key { get; set; }
        public string Name { get; }
        public string Value
        {
            get => value;
            set
            {
                SetProperty(ref this.value, value);
                // DisplayValue is computed from value, so it is notified on every set.
                OnPropertyChanged(nameof(DisplayValue));
            }
        }

        /// <summary>
        /// A null or empty value shows a single space. A masked value shows one '*' per character,
        /// so "abcd" becomes "****".
        /// </summary>
        public string DisplayValue => string.IsNullOrEmpty(value) ? " " : (HideValue ? new string('*', value?.Length ?? 0) : value);
        public bool HideValue { get; }

        public Func<OptionAdapter, Task>? OnClickAsync { get; }

        public OptionAdapter(string key , string name, string value, Func<OptionAdapter, Task>? onClickAsync = null, bool hideValue = false)
        {

            Key = key;
            Name = name;
            this.value = value;
            OnClickAsync = onClickAsync;
            HideValue = hideValue;
        }
    }
}
