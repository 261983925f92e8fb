using System;

namespace ObvaVex.Services
{
    /// <summary>Runs background work and reports the exceptions that nobody awaited.</summary>
    public interface ITaskService
    {
        /// <summary>Raised when background work started through the service ends with an exception.</summary>
        event EventHandler<TaskExceptionEventArgs> UnhandledTaskException;
    }
}
