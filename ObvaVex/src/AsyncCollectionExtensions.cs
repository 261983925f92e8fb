using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvaVex
{
    /// <summary>Extensions of sequences for asynchronous work.</summary>
    public static class AsyncCollectionExtensions
    {
        /// <summary>Runs <paramref name="action"/> on each item, one after the other, awaiting each before the next.</summary>
        public static async Task ForEach<T>(this IEnumerable<T> items, Func<T, Task> action)
        {
            foreach (T item in items)
                await action(item).ConfigureAwait(false);
        }
    }
}
