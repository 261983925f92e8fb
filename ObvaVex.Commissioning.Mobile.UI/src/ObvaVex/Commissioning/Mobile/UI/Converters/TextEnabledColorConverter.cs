using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Converters
{
    /// <summary>
    /// The text colour of a field from its read-only flag: the disabled colour when read-only.
    /// </summary>
    public class TextEnabledColorConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool readOnly && readOnly ? Colors.BaseTextIconDisabledColor : Colors.BaseTextIconColor;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
