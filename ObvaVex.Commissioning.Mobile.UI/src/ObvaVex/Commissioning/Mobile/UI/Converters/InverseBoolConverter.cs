/*
 * Negates a boolean in both binding directions, so one converter serves two-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Converters
{
    /// <summary>
    /// Negates a boolean.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or a non-bool counts as false, so the result is true.
            return !(value is bool flag && flag);
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
