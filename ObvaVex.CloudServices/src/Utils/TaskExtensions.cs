/*
 * Awaits a task with a time limit by racing it against Task.Delay in Task.WhenAny. If the delay
 * finishes first, a TimeoutException is thrown while the original task keeps running. If the task
 * wins, the delay is cancelled and the task is awaited, so its result or exception reaches the
 * caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.CloudServices.Utils
{
    public static class TaskExtensions
    {
        public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
        {
            var timeoutCancellationTokenSource = new CancellationTokenSource();

            if (await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token)) != task)
            {
                throw new TimeoutException("The operation has timed out.");
            }

            timeoutCancellationTokenSource.Cancel();
            await task;
        }

        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            var timeoutCancellationTokenSource = new CancellationTokenSource();

            if (await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token)) == task)
            {
                timeoutCancellationTokenSource.Cancel();
                return await task;
            }

            throw new TimeoutException("The operation has timed out.");
        }
    }
}
