using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace ObvaVex
{
    /// <summary>
    /// Converts an enum value to the text of its <see cref="DescriptionAttribute"/> (the member name when it has none),
    /// and such a text or a member name back to the value.
    /// </summary>
    public class DescriptionEnumConverter : EnumConverter
    {
        public DescriptionEnumConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
                return GetText(EnumType, value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (object item in Enum.GetValues(EnumType))
                    if (GetText(EnumType, item) == text)
                        return item;
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>The description of <paramref name="value"/>, or its name.</summary>
        internal static string GetText(Type enumType, object value)
        {
            string name = Enum.GetName(enumType, value);
            if (name == null)
                return value.ToString();

            var attribute = enumType.GetField(name).GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? name;
        }
    }
}
