using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Runs work as <see cref="LoadingOperation"/>s, showing each one to the user while it runs.
	/// </summary>
	public interface ILoadingService
	{
		/// <summary>
		/// The operations running now, oldest first.
		/// </summary>
		IEnumerable<LoadingOperation> Operations { get; }

		/// <summary>
		/// Runs <paramref name="action"/> on a worker thread while <paramref name="operation"/> is shown.
		/// </summary>
		Task ExecuteOperationAsync(LoadingOperation operation, Action action);

		/// <summary>
		/// Runs <paramref name="action"/> while <paramref name="operation"/> is shown.
		/// </summary>
		Task ExecuteOperationAsync(LoadingOperation operation, Func<Task> action);

		/// <summary>
		/// Runs <paramref name="func"/> on a worker thread while <paramref name="operation"/> is shown, and gives its result.
		/// </summary>
		Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<T> func);

		/// <summary>
		/// Runs <paramref name="func"/> while <paramref name="operation"/> is shown, and gives its result.
		/// </summary>
		Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<Task<T>> func);

		/// <summary>
		/// Ends <paramref name="operation"/> before its work is over: it is marked completed and no longer shown.
		/// </summary>
		void EndOperation(LoadingOperation operation);
	}
}
