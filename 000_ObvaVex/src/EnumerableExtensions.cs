using System;
using System.Collections.Generic;

namespace ObvaVex
{
    /// <summary>Sequence operators that netstandard2.0 lacks.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>The items whose <paramref name="keySelector"/> key was not seen before, in their order.</summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (T item in items)
            {
                if (seen.Add(keySelector(item)))
                    yield return item;
            }
        }
    }
}
