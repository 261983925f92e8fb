/*
 * Formats dates and times and names the locale for display, taking each culture-dependent pattern
 * from the app-wide default UI culture. The format properties supply patterns for FormatDate,
 * LineBreak splits an already formatted value, and RegionName and TimeZoneOffset build location
 * labels. Errors in formatting and naming become empty strings instead of exceptions.
 */
using System;
using System.Globalization;

namespace ObvaVex.Commissioning.Utils
{
    public static class DateUtils
    {
        /// <summary>
        ///     Date and time format
        /// </summary>
        public static string DateTimeFormat => CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortDatePattern
                                               + " " + CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.LongTimePattern;

        /// <summary>
        ///     Date format
        /// </summary>
        public static string DateFormat => CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortDatePattern;

        /// <summary>
        ///     Time format
        /// </summary>
        public static string TimeFormat => "HH:mm:ss";

        /// <summary>
        ///     Short time format
        /// </summary>
        public static string ShortTimeFormat => CultureInfo.DefaultThreadCurrentUICulture.DateTimeFormat.ShortTimePattern;

        /// <summary>
        ///     Language used by the app
        /// </summary>
        public static string ISOLanguage => CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        ///     Splits a date in two lines
        /// </summary>
        public static string LineBreak(string date)
        {
            var newDate = date;
            // Only the first space splits, so a date-and-time value built from DateTimeFormat
            // becomes a date line and a time line; text without a space is returned unchanged.
            var i = date.IndexOf(" ");
            if (i != -1)
                newDate = date.Substring(0, i) + Environment.NewLine + date.Substring(i + 1);
            return newDate;
        }

        /// <summary>
        ///     Formats a date using a format
        /// </summary>
        public static string FormatDate(string format, DateTime date, bool isStandard = true)
        {
            try
            {
                // The default UI culture is used for standard patterns; otherwise invariant info
                // keeps custom patterns such as TimeFormat independent of locale.
                if (isStandard)
                    return date.ToString(format, CultureInfo.DefaultThreadCurrentUICulture);

                return date.ToString(format, DateTimeFormatInfo.InvariantInfo);
            }
            catch
            {
                // An invalid format string yields an empty string rather than an exception.
                return string.Empty;
            }
        }

        public static string RegionName()
        {
            try
            {
                // The region is built from the two-letter language code; if that fails, the
                // language's culture name is tried, then an empty string.
                var region = new RegionInfo(ISOLanguage);
                return region.EnglishName ?? region.DisplayName;
            }
            catch
            {
                try
                {
                    var cultureInfo = new CultureInfo(ISOLanguage);
                    return cultureInfo.EnglishName ?? cultureInfo.DisplayName;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public static string TimeZoneOffset()
        {
            var utcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            // Only whole hours are shown: an offset of +5:30 gives "+5", and a zero offset adds no
            // suffix.
            var sign = utcOffset.Hours > 0 ? $"+{utcOffset.Hours}" : utcOffset.Hours < 0 ? utcOffset.Hours.ToString() : string.Empty;
            return TimeZoneInfo.Local.StandardName + sign;
        }
    }
}
