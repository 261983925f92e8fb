using System;

namespace ObvaVex.Services
{
    /// <summary>Writes the application's log.</summary>
    public interface ILoggerService
    {
        /// <summary>Logs a diagnostic message, with the exception that goes with it when there is one.</summary>
        void Trace(string message, Exception exception);

        /// <summary>Logs an error, with the exception that caused it when there is one.</summary>
        void Error(string message, Exception exception);
    }
}
