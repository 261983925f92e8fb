using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex
{
    /// <summary>Awaitable waits on a <see cref="WaitHandle"/>.</summary>
    public static class WaitHandleAsyncExtensions
    {
        /// <summary>
        /// Waits, without blocking a thread, until <paramref name="handle"/> is signalled, the timeout elapses or
        /// <paramref name="cancellationToken"/> is canceled.
        /// </summary>
        /// <param name="handle">The handle to wait for.</param>
        /// <param name="millisecondsTimeout">The time to wait in milliseconds; <see cref="Timeout.Infinite"/> waits for ever.</param>
        /// <param name="cancellationToken">Cancels the wait; the task then ends as canceled.</param>
        /// <returns><c>true</c> if the handle was signalled, <c>false</c> if the timeout elapsed first.</returns>
        public static Task<bool> WaitOneAsync(this WaitHandle handle, int millisecondsTimeout = Timeout.Infinite, CancellationToken cancellationToken = default)
        {
            if (handle == null)
                throw new ArgumentNullException(nameof(handle));

            if (handle.WaitOne(0))
                return Task.FromResult(true);
            if (millisecondsTimeout == 0)
                return Task.FromResult(false);
            if (cancellationToken.IsCancellationRequested)
                return Task.FromCanceled<bool>(cancellationToken);

            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            RegisteredWaitHandle registration = ThreadPool.RegisterWaitForSingleObject(handle,
                (state, timedOut) => source.TrySetResult(!timedOut), null, millisecondsTimeout, true);
            CancellationTokenRegistration cancellation = cancellationToken.CanBeCanceled
                ? cancellationToken.Register(() => source.TrySetCanceled(cancellationToken))
                : default;

            source.Task.ContinueWith(task =>
            {
                registration.Unregister(null);
                cancellation.Dispose();
            }, TaskScheduler.Default);

            return source.Task;
        }
    }
}
