using System;
using System.Collections.Generic;

namespace ObvaVex
{
    /// <summary>Searches of sequences by a condition.</summary>
    public static class PredicateExtensions
    {
        /// <summary>The position of the first item that matches <paramref name="predicate"/>, or -1 when none does.</summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (predicate(item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
