using System.Collections.Generic;
using System.Linq;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;

namespace ObvaVex.Commissioning.Views
{
    /// <summary>
    /// A dialog that asks to pick one value from a list (a combo box).
    /// </summary>
    public class InputComboViewModel : BaseDialogViewModel
    {
        private string message;
        private IEnumerable<string> values = Enumerable.Empty<string>();
        private string selectedValue;

        /// <summary>
        /// The text shown above the list.
        /// </summary>
        public string Message
        {
            get => message;
            set => SetProperty(ref message, value);
        }

        /// <summary>
        /// The values to pick from; never null.
        /// </summary>
        public IEnumerable<string> Values
        {
            get => values;
            set => SetProperty(ref values, value ?? Enumerable.Empty<string>());
        }

        /// <summary>
        /// The picked value.
        /// </summary>
        public string SelectedValue
        {
            get => selectedValue;
            set => SetProperty(ref selectedValue, value);
        }

        /// <summary>
        /// Closes the dialog with <see cref="DialogResult.Ok"/> when a value of the list is picked.
        /// </summary>
        /// <returns>False if no value of the list is picked</returns>
        public bool Confirm()
        {
            if (SelectedValue is null || !Values.Contains(SelectedValue))
                return false;

            Result = DialogResult.Ok;
            Disappear();
            return true;
        }
    }
}
