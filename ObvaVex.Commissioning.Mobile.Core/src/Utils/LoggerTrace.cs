using System;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.Utils
{
    /// <summary>
    /// Utility class to generate String buffer containing solution debugging info
    /// </summary>
    public static class LoggerTrace
    {
        private static StringBuilder builder = new StringBuilder();
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Writes information about errors or application behavior
        /// </summary>
        /// <param name="lines"></param>
        public static void Write(params string[] lines)
        {
            lock (syncRoot)
            {
                foreach(var line in lines)
                {
                    builder.AppendLine(line);
                }
            }
        }

        /// <summary>
        /// Returns the logging buffer contents
        /// </summary>
        /// <returns></returns>
        public static new string ToString()
        {
            lock (syncRoot)
            {
                return builder.ToString();
            }
        }

        /// <summary>
        /// Clears the logging buffer
        /// </summary>
        public static void Clear()
        {
            lock (syncRoot)
            {
                builder.Clear();
            }
        }
    }
}
