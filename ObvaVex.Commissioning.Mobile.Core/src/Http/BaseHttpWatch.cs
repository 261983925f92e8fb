using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.Http
{
    /// <summary>
    /// Watch of a parameter that a remote HTTP server exposes. The subclass makes the <see cref="HttpSection"/> and
    /// listens to it with <see cref="HttpSection_PropertyChanged"/>; each value the manager reads is parsed with
    /// <see cref="TryParse"/>. Writes go to the manager's queue.
    /// </summary>
    public abstract class BaseHttpWatch : NotificableEntity, IWatch
    {
        /// <summary>Number of samples kept in <see cref="Values"/>.</summary>
        public const int MaxValues = 3600;

        /// <summary>The manager that reads and writes the value.</summary>
        protected readonly BaseHttpManager baseHttpManager;

        /// <summary>The parameter (name, data kind, limits).</summary>
        protected readonly ParameterInfo parameterInfo;

        private readonly object valuesLock = new object();
        private readonly List<WatchValue> values = new List<WatchValue>();
        private bool isMonitored;
        private ValueUnion? value;
        private string error;

        protected BaseHttpWatch(BaseHttpManager baseHttpManager, ParameterInfo parameterInfo)
        {
            this.baseHttpManager = baseHttpManager ?? throw new ArgumentNullException(nameof(baseHttpManager));
            this.parameterInfo = parameterInfo ?? throw new ArgumentNullException(nameof(parameterInfo));
        }

        public event EventHandler<WatchValue> ValueChanged;

        public event EventHandler<WatchValue> ValueRead;

        /// <summary>The section the manager reads into.</summary>
        public HttpSection HttpSection { get; protected set; }

        public ParameterInfo ParameterInfo => parameterInfo;

        public DataKind DataKind => parameterInfo.DataKind;

        public bool IsDigital => DataKind == DataKind.BOOL;

        /// <summary>Last value read (null before the first read or when the server has none).</summary>
        public ValueUnion? Value => value;

        /// <summary>Why the last value could not be parsed (null when it could).</summary>
        public string Error
        {
            get => error;
            private set => SetProperty(ref error, value);
        }

        public bool IsMonitored
        {
            get => isMonitored;
            set
            {
                if (SetProperty(ref isMonitored, value))
                {
                    if (value)
                        baseHttpManager.AddReadSection(HttpSection);
                    else
                        baseHttpManager.RemoveReadSection(HttpSection);
                }
            }
        }

        /// <summary>Value as text; setting it writes the value (an invalid text sets <see cref="Error"/> and writes nothing).</summary>
        public string TextValue
        {
            get => value?.ToText(DataKind);
            set
            {
                string parseError = (value ?? string.Empty).TryParseValue(DataKind, out ValueUnion parsed);
                if (string.IsNullOrEmpty(parseError))
                    parseError = parsed.ValidateValue(DataKind, ParseLimit(parameterInfo.Min), ParseLimit(parameterInfo.Max), Capacity);
                Error = string.IsNullOrEmpty(parseError) ? null : parseError;
                if (Error == null)
                    Write(parsed);
            }
        }

        /// <summary>The servers give texts of any length.</summary>
        public int Capacity => int.MaxValue;

        public IList<WatchValue> Values
        {
            get
            {
                lock (valuesLock)
                    return values.ToList();
            }
        }

        public bool NotifyAllRead { get; set; } = true;

        /// <summary>
        /// Parses a value as the server gave it (null gives true and a null result: the server has no value).
        /// </summary>
        public abstract bool TryParse(object val, out ValueUnion? result);

        /// <summary>
        /// Queues the write of a value as the server takes it.
        /// </summary>
        public abstract bool Write(object val);

        /// <summary>
        /// Queues the write of a value: the number or text that <see cref="DataKind"/> holds.
        /// </summary>
        public virtual bool Write(ValueUnion val)
        {
            if (DataKind == DataKind.BOOL)
                return Write((object)val.BOOL);
            if (DataKind.MatchWith(DataKind.ALLREALTypes))
                return Write((object)val.LREAL);
            if (DataKind.MatchWith(DataKind.ALLINTTypes))
                return Write((object)val.LINT);
            if (DataKind.MatchWith(DataKind.ALMOSTALL))
                return Write((object)val.ULINT);
            return Write((object)val.STRING);
        }

        /// <summary>
        /// Reads the value from the server now (waits for the answer).
        /// </summary>
        public bool Read(out ValueUnion? val)
        {
            val = null;
            (bool ok, string message) = Task.Run(() => baseHttpManager.ReadSection(HttpSection)).GetAwaiter().GetResult();
            if (!ok)
            {
                Error = message;
                return false;
            }
            val = value;
            return Error == null;
        }

        /// <summary>
        /// Takes each value the manager sets on <see cref="HttpSection"/>.
        /// </summary>
        protected void HttpSection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Http.HttpSection.Value))
                return;

            object read = (sender as HttpSection)?.Value;
            if (!TryParse(read, out ValueUnion? parsed))
            {
                Error = $"Invalid value of {parameterInfo.Name}: {read}";
                return;
            }
            Error = null;
            OnValue(parsed, DateTime.Now);
        }

        public override string ToString() => parameterInfo.Name;

        protected override void OnDispose()
        {
            IsMonitored = false;
            if (HttpSection != null)
                HttpSection.PropertyChanged -= HttpSection_PropertyChanged;
            base.OnDispose();
        }

        private void OnValue(ValueUnion? read, DateTime time)
        {
            var watchValue = new WatchValue(time, read);
            lock (valuesLock)
            {
                values.Add(watchValue);
                if (values.Count > MaxValues)
                    values.RemoveRange(0, values.Count - MaxValues);
            }

            ValueUnion? previous = value;
            value = read;
            bool changed = previous.HasValue != read.HasValue || (read.HasValue && !read.Value.Equals(previous.Value));
            if (changed)
                OnPropertyChanged(nameof(TextValue));
            if (NotifyAllRead)
                ValueRead?.Invoke(this, watchValue);
            if (changed)
                ValueChanged?.Invoke(this, watchValue);
        }

        private static double? ParseLimit(string text)
            => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double limit) ? limit : (double?)null;
    }
}
