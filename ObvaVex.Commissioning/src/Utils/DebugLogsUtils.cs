using System;
using System.Collections.Generic;
using System.Text;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Utils
{
    public static partial class DebugLogsUtils
    {
        #region Static Attributes

        /// <summary>
        ///     StringBuilder used to store logs
        /// </summary>
        static StringBuilder sb = new StringBuilder();

        /// <summary>
        ///     Max capacity of the list
        /// </summary>
        static int maxCapacity = 10;

        /// <summary>
        ///     Whether the list has reached its max capacity
        /// </summary>
        static bool reachedMaxCapacity = false;

        /// <summary>
        ///     Diagnostic List
        /// </summary>
        public static List<string> DiagnosticList = new List<string>();

        #endregion

        #region Static Methods

        /// <summary>
        ///     Adds a raw message to the log
        /// </summary>
        public static void Write(string message) => sb.Append(message);

        /// <summary>
        ///     Adds a message to the log
        /// </summary>
        public static void WriteLine(string message)
        {
            var line = $"[{DateTime.UtcNow} {DateUtils.TimeZoneOffset()}] {message}";
            sb.AppendLine(line);

            //Diagnostics
            DiagnosticWriteLine(line);
        }

        /// <summary>
        ///     Saves the message to the filesystem
        /// </summary>
        public static void Save()
        {
            try
            {
                if (!System.IO.Directory.Exists(CommissioningConstants.DebugLogsDir))
                    System.IO.Directory.CreateDirectory(CommissioningConstants.DebugLogsDir);

                FileUtils.WriteAllText(PathUtils.Combine(CommissioningConstants.DebugLogsDir, $"Log_{DateTime.UtcNow:o}.log".Replace(":", string.Empty)), sb.ToString());

                //Removes old files
                var yesterday = PathUtils.Combine(CommissioningConstants.DebugLogsDir, $"Log_{DateTime.UtcNow.AddDays(-1):o}.log".Replace(":", string.Empty));

                //Clear the StringBuilder for a new writing operation
                sb.Clear();

                foreach (var file in System.IO.Directory.GetFiles(CommissioningConstants.DebugLogsDir))
                {
                    if (string.Compare(file, yesterday) < 0)
                    {
                        FileUtils.DeleteSafe(file);
                    }

                }
            }
            catch (Exception)
            {
                //ignored
            }
        }

        /// <summary>
        ///     Adds a message to the diagnostic list
        /// </summary>
        static void DiagnosticWriteLine(string message)
        {
            var separator = "-----------------------------------------------------------------------";
            try
            {
                if (DiagnosticList.Count == maxCapacity && !reachedMaxCapacity)
                    reachedMaxCapacity = true;

                //After reaches max, removes
                if (reachedMaxCapacity)
                    DiagnosticList.RemoveAt(0);

                DiagnosticList.Add(separator + Environment.NewLine
                           +message + Environment.NewLine
                           + separator + Environment.NewLine);
            }
            catch (Exception)
            {
                //ignored
            }
        }

        #endregion
    }
}
