using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Commissioning.Mobile.Http
{
    /// <summary>
    /// Base of the managers that monitor a device through a remote HTTP server (cloud portal or the controller's own
    /// web server). While monitoring, a background loop first sends the queued writes, then reads the monitored
    /// sections in groups of <see cref="MaxReadCount"/>, and waits so that a cycle lasts at least
    /// <see cref="MinPollingDelay"/> ms. The subclass does the HTTP calls.
    /// </summary>
    public abstract class BaseHttpManager
    {
        /// <summary>
        /// Reads that fail in a row before <see cref="ConnectionLost"/> is raised and the monitoring stops.
        /// </summary>
        private const int MaxConsecutiveReadFailures = 3;

        /// <summary>
        /// Pause of the loop while <see cref="MonitoringEnabled"/> is false (ms).
        /// </summary>
        private const int DisabledPollingDelay = 500;

        private readonly object sync = new object();
        private readonly List<HttpSection> readSections = new List<HttpSection>();
        private readonly List<HttpSection> writeSections = new List<HttpSection>();
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim wakeUp = new SemaphoreSlim(0);
        private CancellationTokenSource monitoringCts;

        /// <summary>
        /// False while the app is in background (the App sets it on sleep and resume): the loop keeps the sections
        /// but reads and writes nothing.
        /// </summary>
        public static bool MonitoringEnabled { get; set; } = true;

        /// <summary>
        /// Raised with true before the queued writes are sent and with false after.
        /// </summary>
        public event EventHandler<bool> WriteStatusChanged;

        /// <summary>
        /// Raised once, after the first cycle that has read every monitored section.
        /// </summary>
        public event EventHandler FirstMonitoringCompleted;

        /// <summary>
        /// Raised with the last error when the reads keep failing; the monitoring stops.
        /// </summary>
        public event EventHandler<string> ConnectionLost;

        /// <summary>
        /// Run (on the loop's thread) when the monitoring starts, before the first read.
        /// </summary>
        public Action OnStartMonitoring { get; set; }

        /// <summary>
        /// Run when the monitoring stops.
        /// </summary>
        public Action OnStopMonitoring { get; set; }

        /// <summary>
        /// Whether the monitoring loop is running.
        /// </summary>
        public bool IsMonitoring => monitoringCts != null;

        /// <summary>
        /// Most sections read by one request.
        /// </summary>
        protected abstract int MaxReadCount { get; }

        /// <summary>
        /// Most writes sent in one cycle.
        /// </summary>
        protected abstract int MaxWriteCount { get; }

        /// <summary>
        /// Shortest duration of a monitoring cycle (ms).
        /// </summary>
        protected abstract int MinPollingDelay { get; }

        /// <summary>
        /// Reads one section from the server and sets its value.
        /// </summary>
        public abstract Task<(bool result, string message)> ReadSection(HttpSection section);

        /// <summary>
        /// Reads sections from the server (at most <see cref="MaxReadCount"/>) and sets their values.
        /// </summary>
        public abstract Task<(bool result, string message)> ReadSections(IEnumerable<HttpSection> sections);

        /// <summary>
        /// Writes the value of a section to the server.
        /// </summary>
        public abstract Task<(bool result, string message)> WriteSection(HttpSection section);

        /// <summary>
        /// Adds a section to those the monitoring reads (once per name).
        /// </summary>
        public void AddReadSection(HttpSection section)
        {
            if (section == null)
                return;
            lock (sync)
            {
                if (!readSections.Contains(section))
                    readSections.Add(section);
            }
        }

        /// <summary>
        /// Removes a section from those the monitoring reads.
        /// </summary>
        public void RemoveReadSection(HttpSection section)
        {
            lock (sync)
                readSections.Remove(section);
        }

        /// <summary>
        /// Queues a write: a later write of the same name replaces one not sent yet. While monitoring the loop sends it
        /// at once; otherwise it is sent in background.
        /// </summary>
        public void AddWriteSection(HttpSection section)
        {
            if (section == null)
                return;
            lock (sync)
            {
                writeSections.RemoveAll(s => s.Name == section.Name);
                writeSections.Add(section);
            }

            if (IsMonitoring)
                wakeUp.Release();
            else
                Task.Run(() => SendWritesAsync(CancellationToken.None));
        }

        /// <summary>
        /// Starts the monitoring loop (nothing if it runs already).
        /// </summary>
        public void StartMonitoring()
        {
            CancellationTokenSource cts;
            lock (sync)
            {
                if (monitoringCts != null)
                    return;
                cts = monitoringCts = new CancellationTokenSource();
            }
            Task.Run(() => MonitorAsync(cts.Token));
        }

        /// <summary>
        /// Stops the monitoring loop and runs <see cref="OnStopMonitoring"/>.
        /// </summary>
        public void StopMonitoring()
        {
            CancellationTokenSource cts;
            lock (sync)
            {
                cts = monitoringCts;
                monitoringCts = null;
            }
            if (cts == null)
                return;
            cts.Cancel();
            try
            {
                OnStopMonitoring?.Invoke();
            }
            catch (Exception e)
            {
                Debug.WriteLine($"{GetType().Name}: stop monitoring: {e.Message}");
            }
        }

        private async Task MonitorAsync(CancellationToken token)
        {
            try
            {
                OnStartMonitoring?.Invoke();
            }
            catch (Exception e)
            {
                Debug.WriteLine($"{GetType().Name}: start monitoring: {e.Message}");
            }

            bool firstCompleted = false;
            int failures = 0;
            while (!token.IsCancellationRequested)
            {
                if (!MonitoringEnabled)
                {
                    await WaitAsync(DisabledPollingDelay, token);
                    continue;
                }

                var watch = Stopwatch.StartNew();
                await SendWritesAsync(token);

                HttpSection[] sections;
                lock (sync)
                    sections = readSections.ToArray();

                string error = null;
                int batch = Math.Max(1, MaxReadCount);
                for (int i = 0; i < sections.Length && !token.IsCancellationRequested; i += batch)
                {
                    var group = sections.Skip(i).Take(batch).ToArray();
                    (bool ok, string message) = await SafeAsync(() => group.Length == 1 ? ReadSection(group[0]) : ReadSections(group));
                    if (!ok)
                        error = message ?? string.Empty;
                }
                if (token.IsCancellationRequested)
                    break;

                if (error == null)
                {
                    failures = 0;
                    if (!firstCompleted)
                    {
                        firstCompleted = true;
                        FirstMonitoringCompleted?.Invoke(this, EventArgs.Empty);
                    }
                }
                else if (++failures >= MaxConsecutiveReadFailures)
                {
                    StopMonitoring();
                    ConnectionLost?.Invoke(this, error);
                    break;
                }

                await WaitAsync((int)Math.Max(0, MinPollingDelay - watch.ElapsedMilliseconds), token);
            }
        }

        /// <summary>
        /// Sends the queued writes, at most <see cref="MaxWriteCount"/> per call; the rest wait for the next cycle.
        /// </summary>
        private async Task SendWritesAsync(CancellationToken token)
        {
            await writeLock.WaitAsync();
            try
            {
                HttpSection[] pending;
                lock (sync)
                {
                    pending = writeSections.Take(Math.Max(1, MaxWriteCount)).ToArray();
                    writeSections.RemoveRange(0, pending.Length);
                }
                if (pending.Length == 0)
                    return;

                WriteStatusChanged?.Invoke(this, true);
                try
                {
                    foreach (var section in pending)
                    {
                        if (token.IsCancellationRequested)
                            break;
                        (bool ok, string message) = await SafeAsync(() => WriteSection(section));
                        if (!ok)
                            Debug.WriteLine($"{GetType().Name}: write of {section.Name} failed: {message}");
                    }
                }
                finally
                {
                    WriteStatusChanged?.Invoke(this, false);
                }

                bool more;
                lock (sync)
                    more = writeSections.Count > 0;
                if (more && !IsMonitoring)
                    _ = Task.Run(() => SendWritesAsync(CancellationToken.None));
            }
            finally
            {
                writeLock.Release();
            }
        }

        private static async Task<(bool result, string message)> SafeAsync(Func<Task<(bool result, string message)>> call)
        {
            try
            {
                return await call();
            }
            catch (Exception e)
            {
                return (false, e.Message);
            }
        }

        /// <summary>
        /// Waits <paramref name="milliseconds"/> or until a write is queued or the monitoring stops.
        /// </summary>
        private async Task WaitAsync(int milliseconds, CancellationToken token)
        {
            try
            {
                await wakeUp.WaitAsync(milliseconds, token);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
