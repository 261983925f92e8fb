using System;

namespace ObvaVex.Utils
{
    /// <summary>Range checks on comparable values (dates, numbers).</summary>
    public static class DateTimeRangeExtensions
    {
        /// <summary>Whether <paramref name="value"/> lies between <paramref name="start"/> and <paramref name="end"/>, both included.</summary>
        public static bool IsBetween<T>(this T value, T start, T end) where T : IComparable<T>
        {
            return value.CompareTo(start) >= 0 && value.CompareTo(end) <= 0;
        }
    }
}
