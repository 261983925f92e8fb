using System;
using System.Threading.Tasks;

namespace ObvaVex.Services
{
    /// <summary>
    /// Default <see cref="ITaskService"/>: runs work on the thread pool and raises
    /// <see cref="UnhandledTaskException"/> for every exception the work ends with.
    /// </summary>
    public class TaskService : ITaskService
    {
        /// <inheritdoc/>
        public event EventHandler<TaskExceptionEventArgs> UnhandledTaskException;

        /// <summary>Runs <paramref name="action"/> on the thread pool; an exception it throws is reported, not rethrown.</summary>
        public Task Run(Action action) => Observe(Task.Run(action));

        /// <summary>Runs <paramref name="action"/> on the thread pool; an exception it ends with is reported, not rethrown.</summary>
        public Task Run(Func<Task> action) => Observe(Task.Run(action));

        /// <summary>Reports the exception <paramref name="task"/> ends with, if any; the returned task never faults.</summary>
        public async Task Observe(Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // a canceled task is not a failure
            }
            catch (Exception exception)
            {
                UnhandledTaskException?.Invoke(this, new TaskExceptionEventArgs(exception));
            }
        }
    }
}
