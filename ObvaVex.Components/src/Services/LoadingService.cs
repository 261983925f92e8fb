/*
 * Hands loading operations to the registered ILoadingService when IoC resolves one; otherwise each
 * overload runs the delegate on the thread pool through Task.Run and Run sets the operation's
 * IsCompleted once the work ends, even when it throws. EndOperation follows the same fallback.
 */
using System;
using System.Threading.Tasks;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Static access to the registered <see cref="ILoadingService"/>. When none is registered the work still runs,
	/// on a worker thread, and the operation is marked completed when it ends.
	/// </summary>
	public static class LoadingService
	{
		/// <summary>
		/// Resolved again on every read, so a service registered later is used from then on.
		/// </summary>
		private static ILoadingService Current => IoC.Instance.Resolve<ILoadingService>();

		/// <inheritdoc cref="ILoadingService.ExecuteOperationAsync(LoadingOperation, Action)"/>
		public static Task ExecuteOperationAsync(LoadingOperation operation, Action action)
		{
			ILoadingService service = Current;
			if (service != null)
				return service.ExecuteOperationAsync(operation, action);

			return Run(operation, () => Task.Run(action));
		}

		/// <inheritdoc cref="ILoadingService.ExecuteOperationAsync(LoadingOperation, Func{Task})"/>
		public static Task ExecuteOperationAsync(LoadingOperation operation, Func<Task> action)
		{
			ILoadingService service = Current;
			if (service != null)
				return service.ExecuteOperationAsync(operation, action);

			// Task.Run with a Func<Task> unwraps the inner task, so completion is marked after the
			// asynchronous work ends, not when it starts.
			return Run(operation, () => Task.Run(action));
		}

		/// <inheritdoc cref="ILoadingService.ExecuteOperationAsync{T}(LoadingOperation, Func{T})"/>
		public static Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<T> func)
		{
			ILoadingService service = Current;
			if (service != null)
				return service.ExecuteOperationAsync(operation, func);

			return Run(operation, () => Task.Run(func));
		}

		/// <inheritdoc cref="ILoadingService.ExecuteOperationAsync{T}(LoadingOperation, Func{Task{T}})"/>
		public static Task<T> ExecuteOperationAsync<T>(LoadingOperation operation, Func<Task<T>> func)
		{
			ILoadingService service = Current;
			if (service != null)
				return service.ExecuteOperationAsync(operation, func);

			// Task.Run unwraps the Task<T> here too, so Run<T> awaits the real result.
			return Run(operation, () => Task.Run(func));
		}

		/// <inheritdoc cref="ILoadingService.EndOperation(LoadingOperation)"/>
		public static void EndOperation(LoadingOperation operation)
		{
			// Without a service, ending an operation only marks it completed.
			ILoadingService service = Current;
			if (service != null)
				service.EndOperation(operation);
			else if (operation != null)
				operation.IsCompleted = true;
		}

		private static async Task Run(LoadingOperation operation, Func<Task> work)
		{
			// The finally block marks completion whether the work succeeds or throws; an exception
			// still reaches whoever awaits the returned task.
			try
			{
				await work().ConfigureAwait(false);
			}
			finally
			{
				// A null operation is allowed: the work runs without any completion flag being
				// set.
				if (operation != null)
					operation.IsCompleted = true;
			}
		}

		private static async Task<T> Run<T>(LoadingOperation operation, Func<Task<T>> work)
		{
			try
			{
				return await work().ConfigureAwait(false);
			}
			finally
			{
				if (operation != null)
					operation.IsCompleted = true;
			}
		}
	}
}
