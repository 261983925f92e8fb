using System;

namespace ObvaVex.Targeting
{
    /// <summary>The DATE_AND_TIME of a device: seconds since 1970-01-01.</summary>
    public static class DateAndTime
    {
        /// <summary>The time a device's count of seconds starts from.</summary>
        public static readonly DateTime MinValue = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The whole seconds from <see cref="MinValue"/> to <paramref name="date"/> (its clock time, whatever its kind).</summary>
        public static long ToSeconds(DateTime date)
        {
            return (date.Ticks - MinValue.Ticks) / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// The local time that a date text gives (ISO 8601, RFC 1123 as in feeds, or a count of seconds since
        /// <see cref="MinValue"/>); <see cref="MinValue"/> when the text is none of those.
        /// </summary>
        public static DateTime Parse(string text)
        {
            if (long.TryParse(text, out long seconds))
                return MinValue.AddSeconds(seconds).ToLocalTime();
            if (DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTimeOffset date))
                return date.LocalDateTime;
            return MinValue;
        }
    }
}
