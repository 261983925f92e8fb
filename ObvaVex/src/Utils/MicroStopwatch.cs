using System.Diagnostics;

namespace ObvaVex.Utils
{
    /// <summary>A stopwatch that also reports the elapsed time in microseconds.</summary>
    public class MicroStopwatch
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>Whether the stopwatch is measuring.</summary>
        public bool IsRunning => stopwatch.IsRunning;

        /// <summary>The measured time in microseconds.</summary>
        public long ElapsedMicroseconds => stopwatch.ElapsedTicks * 1000000L / Stopwatch.Frequency;

        /// <summary>The measured time in milliseconds.</summary>
        public long ElapsedMilliseconds => stopwatch.ElapsedMilliseconds;

        /// <summary>Starts or resumes measuring.</summary>
        public void Start() => stopwatch.Start();

        /// <summary>Stops measuring; the elapsed time is kept.</summary>
        public void Stop() => stopwatch.Stop();

        /// <summary>Stops measuring and clears the elapsed time.</summary>
        public void Reset() => stopwatch.Reset();

        /// <summary>Clears the elapsed time and starts measuring.</summary>
        public void Restart() => stopwatch.Restart();
    }
}
