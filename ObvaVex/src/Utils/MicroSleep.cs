using System.Diagnostics;
using System.Threading;

namespace ObvaVex.Utils
{
    /// <summary>Waits with microsecond resolution.</summary>
    public static class MicroSleep
    {
        /// <summary>Blocks the calling thread for <paramref name="microseconds"/>: whole milliseconds are slept, the rest is spun.</summary>
        public static void Sleep(long microseconds)
        {
            if (microseconds <= 0)
                return;

            long endTicks = Stopwatch.GetTimestamp() + microseconds * Stopwatch.Frequency / 1000000L;
            // Thread.Sleep may oversleep by a scheduler quantum, so it covers only what lies well ahead.
            long sleepMilliseconds = microseconds / 1000L - 1;
            if (sleepMilliseconds > 0)
                Thread.Sleep((int)sleepMilliseconds);

            while (Stopwatch.GetTimestamp() < endTicks)
                Thread.SpinWait(20);
        }
    }
}
