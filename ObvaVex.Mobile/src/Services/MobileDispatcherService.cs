/*
 * Runs delegates on the Xamarin.Forms main thread or off it, and chooses the path on each call
 * through the abstract CheckAccess, which a platform subclass supplies. Every method first asks
 * whether the caller is already on the UI thread and, if so, invokes the delegate inline.
 * Otherwise the synchronous variants post through Device.BeginInvokeOnMainThread and block the
 * caller on a ManualResetEvent until the UI thread has run the delegate. The Async variants either
 * post without waiting or await Device.InvokeOnMainThreadAsync.
 */
using ObvaVex.Components.Services;
using ObvaVex.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObvaVex.Mobile.Services
{
    /// <summary>
    /// Implements the <see cref="IDispatcherService"/> interface for Mobile Platforms (Xamarin.Forms) applications.
    /// </summary>
    /// <seealso cref="IDispatcherService"/>
    public abstract class MobileDispatcherService : IDispatcherService
    {
        /// <summary>
        /// Ensures the current thread is the UI thread.
        /// </summary>
        /// <inheritdoc />
        public abstract bool CheckAccess();

        /// <summary>
        /// Ensures execution of code on UI thread. It creates a blocking event that waits until the action is complete.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <inheritdoc />
        public void ExecuteOnUiThread(Action action)
        {
            // The inline branch matters here: posting and then waiting on the event from the UI
            // thread itself would wait for work that this thread could only run after the wait
            // ends.
            if (CheckAccess())
            {
                action.Invoke();
            }
            else
            {
                ManualResetEvent handle = new ManualResetEvent(false);

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        action.Invoke();
                    }
                    finally
                    {
                        // Set sits in finally so the waiting caller is released even when the
                        // action throws; that exception is raised on the UI thread and never
                        // reaches the caller.
                        handle.Set();
                    }
                });

                // Blocks the calling thread until the posted action has finished.
                handle.WaitOne();
                handle.Dispose();
            }
        }

        /// <summary>
        /// Ensures the execution of code not on UI thread for long running tasks.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <inheritdoc />
        public void ExecuteOnBackgroundThread(Action action)
        {
            // If currently not on the UI thread
            if (!CheckAccess())
            {
                // The caller is already off the UI thread, so the action runs synchronously on the
                // caller's thread and this call returns only when the action finishes.
                action.Invoke();
            }
            else
            {
                TaskUtils.DoAction(action);
            }
        }


        public T ExecuteOnUiThread<T>(Func<T> action)
        {
            // The posted lambda captures result and writes it on the UI thread; if the action
            // throws there, finally still releases the wait and default(T) is returned, for
            // example 0 for int or null for a reference type.
            T result = default;

            // If currently on the UI thread, execute the requested action
            if (CheckAccess())
            {
                result = action.Invoke();
            }
            else
            {
                ManualResetEvent handle = new ManualResetEvent(false);

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        result = action.Invoke();
                    }
                    finally
                    {
                        handle.Set();
                    }
                });

                handle.WaitOne();
                handle.Dispose();
            }

            return result;
        }


        /// <summary>
        /// Ensures the execution of code on UI thread without waiting for code execution.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <inheritdoc />
        public void ExecuteOnUiThreadAsync(Action action)
        {
            // If currently on the UI thread, execute the requested action
            if (CheckAccess())
            {
                // On the UI thread the action completes before this method returns, unlike the
                // queued branch.
                action.Invoke();
            }
            else
            {
                // Off the UI thread the action is only queued: this returns at once, and any
                // exception is raised on the UI thread.
                Device.BeginInvokeOnMainThread(action);
            }
        }


        /// <summary>
        /// Ensures execution of code on UI thread and awaits its completion.
        /// Await version
        /// </summary>
        /// <param name="action">The action.</param>
        /// <inheritdoc />
        public async Task ExecuteOnUiThreadAsync(Func<Task> action)
        {
            // If currently on the UI thread, execute the requested action
            if (CheckAccess())
            {
                // Already on the UI thread, so the returned task is awaited directly instead of
                // being marshalled.
                await action.Invoke();
            }
            else
            {
                await Device.InvokeOnMainThreadAsync(action);
            }
        }


        /// <summary>
        /// Ensures the execution of code on UI thread and awaits its result.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <inheritdoc />
        public async Task<T> ExecuteOnUiThreadAsync<T>(Func<Task<T>> action)
        {
            if (CheckAccess())
            {
                return await action.Invoke();
            }
            else
            {
                return await Device.InvokeOnMainThreadAsync<T>(action);
            }
        }
    }
}
