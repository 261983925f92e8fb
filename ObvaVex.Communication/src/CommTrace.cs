using System.Diagnostics;

namespace ObvaVex.Communication
{
    /// <summary>Traces what happens on the communication layers to <see cref="System.Diagnostics.Trace"/>.</summary>
    public static class CommTrace
    {
        /// <summary>Traces a message of <paramref name="sender"/>, formatted from <paramref name="format"/> and <paramref name="args"/>.</summary>
        public static void Trace(object sender, string format, params object[] args)
        {
            string message = args != null && args.Length > 0 ? string.Format(format, args) : format;
            System.Diagnostics.Trace.WriteLine($"{sender?.GetType().Name ?? "-"}: {message}", "Communication");
        }
    }
}
