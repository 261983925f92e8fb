// Part of the stand-in for the Android host: what the Android head would show outside the app (toasts, system
// screens it opens, sounds) is written here, to the console and to host.log in the data directory.
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidHost
{
    /// <summary>
    /// The host's log: one line per thing the Android system would have done for the app.
    /// </summary>
    public static class HostLog
    {
        private static readonly object syncRoot = new object();
        private static readonly List<string> lines = new List<string>();

        /// <summary>The file the lines are appended to; null writes none.</summary>
        public static string FilePath { get; set; }

        /// <summary>Whether the lines are also written to the console.</summary>
        public static bool ToConsole { get; set; }

        /// <summary>The lines written since the host started.</summary>
        public static IReadOnlyList<string> Lines
        {
            get { lock (syncRoot) return lines.ToArray(); }
        }

        /// <summary>Writes <paramref name="line"/>.</summary>
        public static void Write(string line)
        {
            lock (syncRoot)
            {
                lines.Add(line);
                if (ToConsole)
                    Console.WriteLine("[host] " + line);
                if (FilePath != null)
                {
                    try
                    {
                        File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {line}{Environment.NewLine}");
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        /// <summary>Forgets the lines of an earlier start.</summary>
        public static void Clear()
        {
            lock (syncRoot)
                lines.Clear();
        }
    }
}
