using System;

namespace ObvaVex.Services
{
    /// <summary>The exception that ended a background task (see <see cref="ITaskService.UnhandledTaskException"/>).</summary>
    public class TaskExceptionEventArgs : EventArgs
    {
        public TaskExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>The exception.</summary>
        public Exception Exception { get; }
    }
}
