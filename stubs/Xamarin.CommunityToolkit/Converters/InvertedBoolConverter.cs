// Stand-in for the outside library Xamarin.CommunityToolkit (not served by NuGet here), written from its callers.
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>
    /// Turns true into false and false into true, both ways. Usable as a markup extension
    /// (<c>{xct:InvertedBoolConverter}</c>).
    /// </summary>
    public class InvertedBoolConverter : IValueConverter, IMarkupExtension<IValueConverter>
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        /// <inheritdoc />
        public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        /// <inheritdoc />
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;

        private static object Invert(object value)
        {
            if (value is bool b)
                return !b;
            throw new ArgumentException("The value is not a bool.", nameof(value));
        }
    }
}
