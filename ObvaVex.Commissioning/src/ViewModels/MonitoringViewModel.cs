using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ObvaVex.Components.ViewModels;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.ViewModels
{
    /// <summary>
    /// The charts of the monitoring: the watches shown and, while it runs, the values they read, kept per watch.
    /// </summary>
    public class MonitoringViewModel : BaseViewModel
    {
        /// <summary>
        /// Most samples kept per watch; the oldest are dropped
        /// </summary>
        public const int MaxSamples = 3600;

        private readonly object samplesLock = new object();
        private readonly Dictionary<IWatch, List<WatchValue>> samples = new Dictionary<IWatch, List<WatchValue>>();
        private readonly Dictionary<IWatch, string> names = new Dictionary<IWatch, string>();
        private readonly Dictionary<IWatch, string> units = new Dictionary<IWatch, string>();
        private bool isRunning;

        /// <summary>
        /// Raised when watches are added or removed
        /// </summary>
        public event EventHandler OnParameterListChanged;

        /// <summary>
        /// The watches shown in the charts, in order
        /// </summary>
        public ObservableCollection<IWatch> Watches { get; } = new ObservableCollection<IWatch>();

        /// <summary>
        /// True while the values read by the watches are recorded
        /// </summary>
        public bool IsRunning
        {
            get => isRunning;
            private set => SetProperty(ref isRunning, value);
        }

        /// <summary>
        /// Adds a watch to the charts (nothing happens if it is there already)
        /// </summary>
        /// <param name="name">Name shown for the watch</param>
        /// <param name="watch">Watch</param>
        /// <param name="uom">Unit of measure of its values (may be null)</param>
        public void AddWatch(string name, IWatch watch, string uom)
        {
            if (watch is null)
                throw new ArgumentNullException(nameof(watch));
            if (Watches.Contains(watch))
                return;

            lock (samplesLock)
            {
                names[watch] = name;
                units[watch] = uom;
                samples[watch] = new List<WatchValue>();
            }
            if (IsRunning)
                watch.ValueRead += OnWatchValueRead;
            Watches.Add(watch);
            OnParameterListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes all the watches and their recorded values
        /// </summary>
        public void ClearWatches()
        {
            foreach (IWatch watch in Watches)
                watch.ValueRead -= OnWatchValueRead;
            lock (samplesLock)
            {
                samples.Clear();
                names.Clear();
                units.Clear();
            }
            Watches.Clear();
            OnParameterListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forgets the recorded values and keeps the watches
        /// </summary>
        public void ClearWatchesData()
        {
            lock (samplesLock)
                foreach (List<WatchValue> list in samples.Values)
                    list.Clear();
        }

        /// <summary>
        /// The name given to <paramref name="watch"/> when it was added (null if it is not in the charts)
        /// </summary>
        public string GetName(IWatch watch)
        {
            lock (samplesLock)
                return watch != null && names.TryGetValue(watch, out string name) ? name : null;
        }

        /// <summary>
        /// The unit of measure of <paramref name="watch"/> (null if it has none or is not in the charts)
        /// </summary>
        public string GetUnit(IWatch watch)
        {
            lock (samplesLock)
                return watch != null && units.TryGetValue(watch, out string uom) ? uom : null;
        }

        /// <summary>
        /// The values recorded for <paramref name="watch"/>, oldest first
        /// </summary>
        public WatchValue[] GetSamples(IWatch watch)
        {
            lock (samplesLock)
                return watch != null && samples.TryGetValue(watch, out List<WatchValue> list) ? list.ToArray() : new WatchValue[0];
        }

        /// <summary>
        /// Starts recording the values read by the watches
        /// </summary>
        public void Start()
        {
            if (IsRunning)
                return;

            foreach (IWatch watch in Watches.ToArray())
                watch.ValueRead += OnWatchValueRead;
            IsRunning = true;
        }

        /// <summary>
        /// Stops recording; the recorded values stay
        /// </summary>
        public void Stop()
        {
            if (!IsRunning)
                return;

            foreach (IWatch watch in Watches.ToArray())
                watch.ValueRead -= OnWatchValueRead;
            IsRunning = false;
        }

        private void OnWatchValueRead(object sender, WatchValue value)
        {
            if (!(sender is IWatch watch) || value is null)
                return;

            lock (samplesLock)
            {
                if (!samples.TryGetValue(watch, out List<WatchValue> list))
                    return;
                list.Add(value);
                if (list.Count > MaxSamples)
                    list.RemoveRange(0, list.Count - MaxSamples);
            }
        }
    }
}
