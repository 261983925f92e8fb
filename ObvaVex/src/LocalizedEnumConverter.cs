/*
 * Converts enum values to localized display text and back, for components that use TypeDescriptor
 * converters. To get a member's text, it builds a key from the type and member names and tries
 * each ResourceManager made from the enum assembly's ".resources" manifest names; the first
 * non-empty string wins, otherwise DescriptionEnumConverter supplies the text. To get a member
 * from text, it compares the text with each member's text in the same culture.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace ObvaVex
{
    /// <summary>
    /// Converts an enum value to a text of the UI culture: the string resource named "{EnumType}_{Member}" in the
    /// resources embedded in the enum's assembly; without one, its <see cref="DescriptionAttribute"/> or its name.
    /// Such a text or a member name converts back to the value.
    /// </summary>
    public class LocalizedEnumConverter : EnumConverter
    {
        /// <summary>
        /// Caches one array per assembly, built on first use and shared by all converter instances.
        /// The array order follows the manifest names, which decides which resource wins when
        /// several define the same key.
        /// </summary>
        private static readonly ConcurrentDictionary<Assembly, ResourceManager[]> resourceManagers = new ConcurrentDictionary<Assembly, ResourceManager[]>();

        public LocalizedEnumConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
                return GetText(value, culture);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // The first match in Enum.GetValues order wins, so two members with the same text
                // both parse to the first. An unmatched string goes to the base converter.
                foreach (object item in Enum.GetValues(EnumType))
                    if (GetText(item, culture) == text)
                        return item;
            }
            return base.ConvertFrom(context, culture, value);
        }

        private string GetText(object value, CultureInfo culture)
        {
            // For a member Red of an enum Color, the key is "Color_Red".
            string key = $"{EnumType.Name}_{Enum.GetName(EnumType, value)}";
            foreach (ResourceManager manager in resourceManagers.GetOrAdd(EnumType.Assembly, LoadResourceManagers))
            {
                // A null culture falls back to CurrentUICulture.
                string text = manager.GetString(key, culture ?? CultureInfo.CurrentUICulture);
                if (!string.IsNullOrEmpty(text))
                    return text;
            }
            return DescriptionEnumConverter.GetText(EnumType, value);
        }

        private static ResourceManager[] LoadResourceManagers(Assembly assembly)
        {
            const string suffix = ".resources";
            // The manifest name "App.Strings.resources" becomes the base name "App.Strings", the
            // form ResourceManager expects.
            return assembly.GetManifestResourceNames()
                .Where(name => name.EndsWith(suffix, StringComparison.Ordinal))
                .Select(name => new ResourceManager(name.Substring(0, name.Length - suffix.Length), assembly))
                .ToArray();
        }
    }
}
