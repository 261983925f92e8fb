/*
 * Maps a dialog entry's input type to the soft keyboard its binding shows, one way only.
 */
using System;
using System.Globalization;
using ObvaVex.Components.Services;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.UI.Converters
{
    /// <summary>
    /// The keyboard of an entry of a <see cref="DialogInputType"/>.
    /// </summary>
    public class DialogEntryTypeToKeyboardConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any value that is not a DialogInputType becomes a null nullable, so it falls
            // to the default keyboard.
            switch (value as DialogInputType?)
            {
                case DialogInputType.Email: return Keyboard.Email;
                case DialogInputType.NumberOnly:
                case DialogInputType.NumberDecimal:
                // The NFC password entry gets the numeric keyboard, like both number types.
                case DialogInputType.PasswordNFC: return Keyboard.Numeric;
                default: return Keyboard.Default;
            }
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
