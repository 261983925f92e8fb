using System;

namespace ObvaVex.Utils
{
    /// <summary>Range checks on <see cref="DateTime"/>.</summary>
    public static class DateTimeRangeExtensions
    {
        /// <summary>Whether <paramref name="value"/> lies between <paramref name="start"/> and <paramref name="end"/>, both included.</summary>
        public static bool IsBetween(this DateTime value, DateTime start, DateTime end)
        {
            return value >= start && value <= end;
        }
    }
}
