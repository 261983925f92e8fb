using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ObvaVex.Targeting.Services
{
    /// <summary>
    /// Default <see cref="IPosixZoneService"/>. The daylight-saving rule is taken from the transitions the zone has in
    /// the current year, so it does not depend on how the platform stores its adjustment rules.
    /// </summary>
    public class DefaultPosixZoneService : IPosixZoneService
    {
        private static readonly Regex Abbreviation = new Regex("^[A-Za-z]{3,6}$");

        /// <summary>The POSIX TZ string of <paramref name="timeZone"/> (the local zone when null).</summary>
        public string GetPosixString(TimeZoneInfo timeZone)
        {
            TimeZoneInfo zone = timeZone ?? TimeZoneInfo.Local;
            int year = DateTime.UtcNow.Year;

            // The offset of standard time in the current year (the base offset may have changed over the years).
            DateTime? start = null, end = null;
            TimeSpan standardOffset = zone.BaseUtcOffset, daylightOffset = zone.BaseUtcOffset;
            bool found = FindTransitions(zone, year, ref start, ref end, ref standardOffset, ref daylightOffset);

            if (!found && standardOffset == TimeSpan.Zero)
                return "UTC0";

            var builder = new StringBuilder();
            builder.Append(Name(zone.StandardName, standardOffset));
            builder.Append(Offset(-standardOffset));
            if (!found)
                return builder.ToString();

            builder.Append(Name(zone.DaylightName, daylightOffset));
            if (daylightOffset - standardOffset != TimeSpan.FromHours(1))
                builder.Append(Offset(-daylightOffset));

            // POSIX: the start is given in local standard time, the end in local daylight time.
            builder.Append(',').Append(Rule(start.Value + standardOffset));
            builder.Append(',').Append(Rule(end.Value + daylightOffset));
            return builder.ToString();
        }

        /// <summary>
        /// Finds the UTC instants of the year when daylight time starts and ends, to the minute, and the two offsets.
        /// </summary>
        private static bool FindTransitions(TimeZoneInfo zone, int year, ref DateTime? start, ref DateTime? end, ref TimeSpan standardOffset, ref TimeSpan daylightOffset)
        {
            if (!zone.SupportsDaylightSavingTime)
            {
                standardOffset = zone.GetUtcOffset(new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                return false;
            }

            DateTime from = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime to = from.AddYears(1);
            bool previous = zone.IsDaylightSavingTime(from);
            bool haveStandard = false;
            for (DateTime hour = from.AddHours(1); hour <= to; hour = hour.AddHours(1))
            {
                bool current = zone.IsDaylightSavingTime(hour);
                if (!current && !haveStandard)
                {
                    standardOffset = zone.GetUtcOffset(hour);
                    haveStandard = true;
                }
                if (current != previous)
                {
                    DateTime instant = Refine(zone, hour.AddHours(-1), hour);
                    if (current)
                    {
                        start = start ?? instant;
                        daylightOffset = zone.GetUtcOffset(hour);
                    }
                    else
                    {
                        end = end ?? instant;
                    }
                }
                previous = current;
            }

            return start.HasValue && end.HasValue;
        }

        /// <summary>The first minute after <paramref name="before"/> whose daylight state is the one of <paramref name="after"/>.</summary>
        private static DateTime Refine(TimeZoneInfo zone, DateTime before, DateTime after)
        {
            bool target = zone.IsDaylightSavingTime(after);
            DateTime low = before, high = after;
            while ((high - low) > TimeSpan.FromMinutes(1))
            {
                DateTime middle = low.AddTicks((high - low).Ticks / 2);
                middle = new DateTime(middle.Ticks - middle.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc);
                if (middle <= low)
                    break;
                if (zone.IsDaylightSavingTime(middle) == target)
                    high = middle;
                else
                    low = middle;
            }
            return high;
        }

        /// <summary>The transition rule "Mm.w.d[/time]" of a local wall-clock instant (week 5 = the last in the month).</summary>
        private static string Rule(DateTime local)
        {
            int daysInMonth = DateTime.DaysInMonth(local.Year, local.Month);
            int week = local.Day + 7 > daysInMonth ? 5 : (local.Day - 1) / 7 + 1;
            string rule = string.Format(CultureInfo.InvariantCulture, "M{0}.{1}.{2}", local.Month, week, (int)local.DayOfWeek);

            TimeSpan time = local.TimeOfDay;
            if (time != TimeSpan.FromHours(2))
                rule += "/" + Time(time);
            return rule;
        }

        /// <summary>A zone abbreviation: the platform's name when it is one (e.g. CET), else the quoted offset (e.g. &lt;+0530&gt;).</summary>
        private static string Name(string platformName, TimeSpan utcOffset)
        {
            if (!string.IsNullOrEmpty(platformName) && Abbreviation.IsMatch(platformName))
                return platformName.ToUpperInvariant();

            string sign = utcOffset < TimeSpan.Zero ? "-" : "+";
            TimeSpan value = utcOffset.Duration();
            string text = value.Minutes == 0
                ? string.Format(CultureInfo.InvariantCulture, "{0}{1:00}", sign, (int)value.TotalHours)
                : string.Format(CultureInfo.InvariantCulture, "{0}{1:00}{2:00}", sign, (int)value.TotalHours, value.Minutes);
            return "<" + text + ">";
        }

        /// <summary>A POSIX offset ([-]h[:mm[:ss]]), which is the time to add to local time to get UTC.</summary>
        private static string Offset(TimeSpan offset)
        {
            return (offset < TimeSpan.Zero ? "-" : string.Empty) + Time(offset.Duration());
        }

        private static string Time(TimeSpan time)
        {
            var text = new StringBuilder(((int)time.TotalHours).ToString(CultureInfo.InvariantCulture));
            if (time.Minutes != 0 || time.Seconds != 0)
                text.Append(':').Append(time.Minutes.ToString("00", CultureInfo.InvariantCulture));
            if (time.Seconds != 0)
                text.Append(':').Append(time.Seconds.ToString("00", CultureInfo.InvariantCulture));
            return text.ToString();
        }
    }
}
