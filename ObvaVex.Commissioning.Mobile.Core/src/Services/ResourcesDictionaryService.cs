using System.Globalization;
using ObvaVex.Commissioning.Contracts;
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// <see cref="IResourcesDictionaryService"/> over the resources of the running Xamarin.Forms application
    /// (its theme colours, fonts and images).
    /// </summary>
    public class ResourcesDictionaryService : IResourcesDictionaryService
    {
        /// <summary>
        /// The resource stored under <paramref name="key"/>, or null when there is none. Colours are given as CSS
        /// colours (#RRGGBB, or rgba(...) when not opaque), since the callers write them into HTML exports.
        /// </summary>
        public object Get(string key)
        {
            ResourceDictionary resources = Application.Current?.Resources;
            if (key == null || resources == null || !resources.TryGetValue(key, out object value))
                return null;

            if (value is Color color)
                return ToCss(color);
            return value;
        }

        /// <summary>
        /// Stores <paramref name="value"/> under <paramref name="key"/> in the application's resources, replacing what was there.
        /// </summary>
        /// <returns><c>false</c> when there is no running application.</returns>
        public bool Set(string key, object value)
        {
            ResourceDictionary resources = Application.Current?.Resources;
            if (key == null || resources == null)
                return false;

            resources[key] = value;
            return true;
        }

        private static string ToCss(Color color)
        {
            int r = (int)(color.R * 255 + 0.5), g = (int)(color.G * 255 + 0.5), b = (int)(color.B * 255 + 0.5);
            if (color.A >= 1)
                return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", r, g, b);
            return string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3:0.###})", r, g, b, color.A);
        }
    }
}
