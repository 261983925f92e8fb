// Stand-in for the vendor library File2CFHelper (not on NuGet), written from its callers.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace File2CFHelper
{
    /// <summary>
    /// Reads the attributes of the stand-in's file format. The real .2cf/.2ct formats are not known here; this
    /// stand-in reads an XML rendering of the same model (see <see cref="HighLevel.File2CF"/> and
    /// <see cref="HighLevel.CT.File2CT"/>).
    /// </summary>
    internal static class XmlRead
    {
        /// <summary>The text of an attribute (null when missing).</summary>
        public static string Text(XElement element, string name) => element.Attribute(name)?.Value;

        /// <summary>The integer of an attribute (decimal, or hexadecimal with 0x; <paramref name="fallback"/> when missing).</summary>
        public static int Int(XElement element, string name, int fallback = 0)
        {
            string text = Text(element, name)?.Trim();
            if (string.IsNullOrEmpty(text))
                return fallback;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>The boolean of an attribute (true, false, 1 or 0; false when missing).</summary>
        public static bool Bool(XElement element, string name)
        {
            string text = Text(element, name)?.Trim();
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The enum member named by an attribute (case-insensitive; <paramref name="fallback"/> when missing).</summary>
        public static T Enum<T>(XElement element, string name, T fallback) where T : struct
        {
            string text = Text(element, name);
            return string.IsNullOrWhiteSpace(text) ? fallback : (T)System.Enum.Parse(typeof(T), text.Trim(), true);
        }
    }
}
