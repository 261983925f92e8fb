using System;
using System.Threading.Tasks;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Runs code on the UI thread.
	/// </summary>
	public interface IDispatcherService
	{
		/// <summary>
		/// Runs <paramref name="action"/> on the UI thread and returns when it has finished.
		/// </summary>
		void ExecuteOnUiThread(Action action);

		/// <summary>
		/// Runs <paramref name="action"/> on the UI thread and returns its result once it has finished.
		/// </summary>
		T ExecuteOnUiThread<T>(Func<T> action);

		/// <summary>
		/// Queues <paramref name="action"/> on the UI thread without waiting for it (it runs at once when called from the UI thread).
		/// </summary>
		void ExecuteOnUiThreadAsync(Action action);

		/// <summary>
		/// Runs <paramref name="action"/> on the UI thread; the returned task completes when the action's task does.
		/// </summary>
		Task ExecuteOnUiThreadAsync(Func<Task> action);
	}
}
