using System;
using System.IO;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Utils
{
    public static partial class DebugLogsUtils
    {
        #region Static Properties

        /// <summary>
        ///     Path of the status debug file ("agent.log" in the debug logs directory), where <see cref="CloseLogs"/>
        ///     records the end of each log session (<see cref="Save"/> prunes it with the old log files)
        /// </summary>
        public static string LogStatusDebugFilePath => PathUtils.Combine(CommissioningConstants.DebugLogsDir, "agent.log");

        #endregion

        #region Static Methods

        /// <summary>
        ///     Ends the log session, before the application closes: the buffered lines are saved to a dated log file
        ///     when <paramref name="save"/> is true and dropped otherwise, the diagnostic list is emptied, and the end of
        ///     the session is appended to the status debug file
        /// </summary>
        public static void CloseLogs(bool save)
        {
            if (save)
                Save();
            else
                sb.Clear();

            DiagnosticList.Clear();
            reachedMaxCapacity = false;

            try
            {
                if (!Directory.Exists(CommissioningConstants.DebugLogsDir))
                    Directory.CreateDirectory(CommissioningConstants.DebugLogsDir);

                File.AppendAllText(LogStatusDebugFilePath,
                    $"[{DateTime.UtcNow} {DateUtils.TimeZoneOffset()}] Logs closed ({(save ? "saved" : "not saved")}){Environment.NewLine}");
            }
            catch (Exception)
            {
                //ignored
            }
        }

        #endregion
    }
}
