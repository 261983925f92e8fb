// Stand-in for the Android main thread (the main Looper and its synchronization context): one thread of the process
// runs the UI work one piece at a time, in the order it was posted; an await on it goes on there.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AndroidHost.Forms
{
    /// <summary>
    /// The process's UI thread: what is posted to it runs there, one piece at a time.
    /// </summary>
    public static class HostMainThread
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly Thread thread = StartThread();

        /// <summary>Whether the calling thread is the UI thread.</summary>
        public static bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>Queues <paramref name="action"/> to run on the UI thread after what is queued already.</summary>
        public static void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>Runs <paramref name="action"/> on the UI thread (at once when called there) and waits for its end.</summary>
        public static void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>Runs <paramref name="func"/> on the UI thread (at once when called there) and gives its result.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            T result = default;
            ExceptionDispatchInfo failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception exception)
                    {
                        failure = ExceptionDispatchInfo.Capture(exception);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            failure?.Throw();
            return result;
        }

        /// <summary>
        /// Waits until the UI thread has run what was queued and nothing more is queued (<paramref name="timeout"/> at
        /// most), as a UI test waits for the main looper to be idle before it looks at the screen.
        /// </summary>
        /// <returns>Whether the UI thread became idle in time.</returns>
        public static bool WaitForIdle(TimeSpan timeout)
        {
            if (IsCurrent)
                return true;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                var reached = new ManualResetEventSlim();
                Post(reached.Set);
                TimeSpan left = timeout - watch.Elapsed;
                if (!reached.Wait(left < TimeSpan.Zero ? TimeSpan.Zero : left))
                    return false;
            }
            while (queue.Count > 0 && watch.Elapsed < timeout);
            return queue.Count == 0;
        }

        private static Thread StartThread()
        {
            var started = new Thread(Loop) { IsBackground = true, Name = "main" };
            started.Start();
            return started;
        }

        /// <summary>
        /// Runs the queue. What fails on the UI thread (an async void handler's fault too) is written to the host log,
        /// and the thread goes on with the next piece.
        /// </summary>
        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    HostLog.Write($"main thread: {exception}");
                }
            }
        }

        /// <summary>The UI thread's synchronization context: continuations are posted to the UI thread.</summary>
        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                HostMainThread.Post(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                Invoke(() => callback(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
