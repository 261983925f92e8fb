/*
 * Provides single shared instances of the event arguments for count, indexer and reset
 * notifications, so raising these events repeatedly reuses them instead of allocating new
 * arguments each time.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace System.Collections.ObjectModel
{
    /// <summary>
    /// Cache for property changed event arguments.
    /// </summary>
    static class EventArgsCache
    {
        internal static readonly PropertyChangedEventArgs CountPropertyChanged =
            new PropertyChangedEventArgs("Count");
        /// <summary>
        /// "Item[]" is the property name that bindings watch for indexer changes.
        /// </summary>
        internal static readonly PropertyChangedEventArgs IndexerPropertyChanged =
            new PropertyChangedEventArgs("Item[]");
        internal static readonly NotifyCollectionChangedEventArgs ResetCollectionChanged =
            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
    }
}
