using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObvaVex.Components.Services;

namespace ObvaVex.Components.Collections
{
	/// <summary>
	/// An observable collection whose changes run on the UI thread (through the registered <see cref="IDispatcherService"/>),
	/// so that views bound to it may be changed from worker threads. With no dispatcher registered the changes run at once.
	/// </summary>
	/// <typeparam name="T">Type of the items</typeparam>
	public class DispatchedObservableCollection<T> : ObservableCollection<T>
	{
		/// <summary>
		/// Creates an empty collection.
		/// </summary>
		public DispatchedObservableCollection()
		{
		}

		/// <summary>
		/// Creates a collection holding <paramref name="items"/>.
		/// </summary>
		public DispatchedObservableCollection(IEnumerable<T> items) : base(items)
		{
		}

		/// <summary>
		/// The index of the first item that matches <paramref name="match"/>, or -1.
		/// </summary>
		public int IndexOf(Func<T, bool> match)
		{
			if (match == null)
				throw new ArgumentNullException(nameof(match));

			for (int i = 0; i < Count; i++)
				if (match(this[i]))
					return i;
			return -1;
		}

		/// <inheritdoc/>
		protected override void InsertItem(int index, T item) => Dispatch(() => base.InsertItem(index, item));

		/// <inheritdoc/>
		protected override void RemoveItem(int index) => Dispatch(() => base.RemoveItem(index));

		/// <inheritdoc/>
		protected override void SetItem(int index, T item) => Dispatch(() => base.SetItem(index, item));

		/// <inheritdoc/>
		protected override void MoveItem(int oldIndex, int newIndex) => Dispatch(() => base.MoveItem(oldIndex, newIndex));

		/// <inheritdoc/>
		protected override void ClearItems() => Dispatch(() => base.ClearItems());

		private static void Dispatch(Action action)
		{
			IDispatcherService dispatcher = IoC.Instance.Resolve<IDispatcherService>();
			if (dispatcher != null)
				dispatcher.ExecuteOnUiThread(action);
			else
				action();
		}
	}
}
