using System;
using System.Diagnostics;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// Writes the application's log messages to <see cref="Trace"/>, whose listeners decide where they go.
	/// </summary>
	public static class LoggerService
	{
		/// <summary>
		/// Logs an error, with the exception that caused it when there is one.
		/// </summary>
		public static void Error(string message, Exception exception = null)
		{
			string text = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} ERROR {message}";
			if (exception != null)
				text += Environment.NewLine + exception;

			Trace.TraceError(text);
		}
	}

	/// <summary>
	/// The <see cref="ObvaVex.Services.ILoggerService"/> the application registers: it writes through <see cref="LoggerService"/>.
	/// </summary>
	public class TraceLoggerService : ObvaVex.Services.ILoggerService
	{
		public void Error(string message, Exception exception) => LoggerService.Error(message, exception);

		public void Trace(string message, Exception exception)
		{
			System.Diagnostics.Trace.WriteLine(exception == null ? message : message + Environment.NewLine + exception);
		}
	}
}
