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

        /// <summary>The first item with the largest key; throws on an empty sequence.</summary>
        public static T MaxBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            using (IEnumerator<T> e = items.GetEnumerator())
            {
                if (!e.MoveNext())
                    throw new InvalidOperationException("The sequence is empty.");
                return MaxBy(e, keySelector);
            }
        }

        /// <summary>The first item with the largest key, or the default of <typeparamref name="T"/> for a null or empty sequence.</summary>
        public static T MaxByOrDefault<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            if (items == null)
                return default;
            using (IEnumerator<T> e = items.GetEnumerator())
                return e.MoveNext() ? MaxBy(e, keySelector) : default;
        }

        private static T MaxBy<T, TKey>(IEnumerator<T> e, Func<T, TKey> keySelector)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            T best = e.Current;
            TKey bestKey = keySelector(best);
            while (e.MoveNext())
            {
                TKey key = keySelector(e.Current);
                if (comparer.Compare(key, bestKey) > 0)
                {
                    best = e.Current;
                    bestKey = key;
                }
            }
            return best;
        }
    }
}
