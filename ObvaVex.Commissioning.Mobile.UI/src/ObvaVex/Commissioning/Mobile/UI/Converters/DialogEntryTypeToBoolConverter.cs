using System;
using System.Globalization;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Converters
{
    /// <summary>
    /// Whether an entry of a <see cref="DialogInputType"/> hides its text (the password types).
    /// </summary>
    public class DialogEntryTypeToBoolConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DialogInputType type && (type == DialogInputType.Password || type == DialogInputType.PasswordNFC);
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
