using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ObvaVex.Components.Utils
{
	/// <summary>
	/// Extensions of <see cref="BindingList{T}"/>.
	/// </summary>
	public static class BindingListExtensions
	{
		/// <summary>
		/// Replaces the items of <paramref name="list"/> with <paramref name="items"/>, in their order. The list raises one
		/// reset notification at the end (when it raises notifications at all) instead of one per item.
		/// </summary>
		public static void Update<T>(this BindingList<T> list, IEnumerable<T> items)
		{
			T[] newItems = items?.ToArray() ?? new T[0];
			bool raise = list.RaiseListChangedEvents;
			list.RaiseListChangedEvents = false;
			try
			{
				list.Clear();
				foreach (T item in newItems)
					list.Add(item);
			}
			finally
			{
				list.RaiseListChangedEvents = raise;
			}

			if (raise)
				list.ResetBindings();
		}
	}
}
