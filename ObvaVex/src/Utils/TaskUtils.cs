using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Utils
{
    /// <summary>Task helpers.</summary>
    public static class TaskUtils
    {
        /// <summary>Blocks the calling thread for <paramref name="milliseconds"/>.</summary>
        public static void Delay(int milliseconds)
        {
            if (milliseconds > 0)
                Thread.Sleep(milliseconds);
        }

        /// <summary>Blocks the calling thread for <paramref name="milliseconds"/>, or until <paramref name="cancellationToken"/> is cancelled.</summary>
        public static void Delay(int milliseconds, CancellationToken cancellationToken)
        {
            cancellationToken.WaitHandle.WaitOne(Math.Max(milliseconds, 0));
        }

        /// <summary>Runs <paramref name="action"/> on the thread pool; an exception it throws is traced under <paramref name="name"/> and ends the task.</summary>
        public static Task DoAction(Action action, string name = null)
        {
            return DoAction(action, CancellationToken.None, name);
        }

        /// <summary>Runs <paramref name="action"/> on the thread pool unless <paramref name="cancellationToken"/> is cancelled first; an exception it throws is traced under <paramref name="name"/> and ends the task.</summary>
        public static Task DoAction(Action action, CancellationToken cancellationToken, string name = null)
        {
            return Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"{name ?? action.Method.Name}: {ex}");
                }
            }, cancellationToken);
        }

        /// <summary>Runs <paramref name="function"/> on the thread pool unless <paramref name="cancellationToken"/> is cancelled first; the task gives its result.</summary>
        public static Task<T> DoAction<T>(Func<T> function, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(function, cancellationToken, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>Runs <paramref name="action"/> on the thread pool; an exception it throws is traced under <paramref name="name"/> and ends the task.</summary>
        public static Task DoAction(Func<Task> action, string name = null)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await action();
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"{name ?? action.Method.Name}: {ex}");
                }
            });
        }

        /// <summary>Waits <paramref name="delay"/> milliseconds, then runs <paramref name="action"/> as <see cref="DoAction(Action, string)"/> does.</summary>
        public static async Task DoActionDelayed(int delay, Action action, string name = null)
        {
            await Task.Delay(Math.Max(delay, 0)).ConfigureAwait(false);
            await DoAction(action, name).ConfigureAwait(false);
        }

        /// <summary>Waits <paramref name="delay"/> milliseconds, then runs <paramref name="action"/> as <see cref="DoAction(Func{Task}, string)"/> does.</summary>
        public static async Task DoActionDelayed(int delay, Func<Task> action, string name = null)
        {
            await Task.Delay(Math.Max(delay, 0)).ConfigureAwait(false);
            await DoAction(action, name).ConfigureAwait(false);
        }
    }
}
