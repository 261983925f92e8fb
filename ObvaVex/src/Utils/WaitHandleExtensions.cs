using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Utils
{
    /// <summary>Extensions of <see cref="WaitHandle"/>.</summary>
    public static class WaitHandleExtensions
    {
        /// <summary>A task that completes when the handle is signalled.</summary>
        public static Task ToTask(this WaitHandle handle)
        {
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => source.TrySetResult(true), null, Timeout.Infinite, true);
            return source.Task;
        }
    }
}
