using System;
using System.Globalization;

namespace ObvaVex.Targeting
{
    /// <summary>
    /// Reads the text of a DATE_AND_TIME value: the device's count of seconds since 1970-01-01 (as a DT variable is shown),
    /// the IEC literal <c>DT#yyyy-MM-dd-HH:mm:ss</c> (or <c>DATE_AND_TIME#...</c>), or <c>yyyy-MM-dd-HH:mm:ss</c>.
    /// </summary>
    public class DataTypeFormatterDateAndTime
    {
        private static readonly string[] Formats = { "yyyy-MM-dd-HH:mm:ss", "yyyy-MM-dd-HH:mm:ss.FFF", "yyyy-MM-dd-HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss" };
        private static readonly string[] Prefixes = { "DATE_AND_TIME#", "DT#", "LDT#" };

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static DataTypeFormatterDateAndTime Instance { get; } = new DataTypeFormatterDateAndTime();

        /// <summary>
        /// Reads <paramref name="text"/> as a date and time (device time, which has no time zone).
        /// </summary>
        /// <param name="text">The text</param>
        /// <param name="value">The date and time read; <see cref="DateAndTime.MinValue"/> on error</param>
        /// <returns>Null if the text was read, otherwise what is wrong with it</returns>
        public string TryParse(string text, out DateTime value)
        {
            value = DateAndTime.MinValue;
            if (string.IsNullOrWhiteSpace(text))
                return "Empty date and time";

            string trimmed = text.Trim();
            if (ulong.TryParse(trimmed, NumberStyles.None, CultureInfo.InvariantCulture, out ulong seconds))
            {
                if (seconds > uint.MaxValue)
                    return $"Date and time out of range: {text}";
                value = DateAndTime.MinValue.AddSeconds(seconds);
                return null;
            }

            foreach (string prefix in Prefixes)
            {
                if (trimmed.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    trimmed = trimmed.Substring(prefix.Length);
                    break;
                }
            }

            if (DateTime.TryParseExact(trimmed, Formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
            {
                value = DateTime.SpecifyKind(parsed, DateTimeKind.Utc);
                return null;
            }

            return $"Invalid date and time: {text}";
        }
    }
}
