using System;
using System.Collections.Generic;

namespace ObvaVex
{
    /// <summary>Extensions of sequences and arrays.</summary>
    public static class CollectionExtensions
    {
        /// <summary>Runs <paramref name="action"/> on each item.</summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        /// <summary>Whether the collection is null or has no item.</summary>
        public static bool IsNullOrEmpty<T>(this ICollection<T> items) => items == null || items.Count == 0;

        /// <summary>Sets every item to <paramref name="value"/>.</summary>
        public static void Fill<T>(this T[] items, T value)
        {
            for (int i = 0; i < items.Length; i++)
                items[i] = value;
        }

        /// <summary>A copy of the items from <paramref name="offset"/> to the end.</summary>
        public static T[] Slice<T>(this T[] items, int offset) => Slice(items, offset, items.Length - offset);

        /// <summary>A copy of <paramref name="length"/> items from <paramref name="offset"/>.</summary>
        public static T[] Slice<T>(this T[] items, int offset, int length)
        {
            var result = new T[length];
            Array.Copy(items, offset, result, 0, length);
            return result;
        }
    }
}
