using System.IO;

namespace ObvaVex.Communication
{
    /// <summary>Settings of the communication traffic logs.</summary>
    public static class Constants
    {
        /// <summary>The folder of the traffic logs; the application sets it at start.</summary>
        public static string PathLogSerial { get; set; } = Path.Combine(Path.GetTempPath(), "CommunicationLogs");

        /// <summary>The marker file whose presence switches the traffic logs on (in <see cref="PathLogSerial"/>).</summary>
        public static string AllowLogSerial => Path.Combine(PathLogSerial, "AllowLogSerial");
    }
}
