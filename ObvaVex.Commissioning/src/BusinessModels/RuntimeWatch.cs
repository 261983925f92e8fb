using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObvaVex.Communication;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.BusinessModels
{
    /// <summary>
    /// Watch of a value in the memory of a runtime target: it reads the value on demand or, while monitored, each time
    /// the memory monitoring of the target reads it, and writes it. Values are little endian; a BOOL is one bit of a byte
    /// </summary>
    public abstract class RuntimeWatch : NotificableEntity, IWatch
    {
        #region Constants

        /// <summary>
        /// Number of samples kept in <see cref="Values"/>
        /// </summary>
        public const int MaxValues = 3600;
        #endregion

        #region Variables

        private readonly object valuesLock = new object();
        private readonly List<WatchValue> values = new List<WatchValue>();
        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();
        private RuntimeTarget target;
        private MemorySectionInfo section;
        private string expression;
        private bool isSampling;
        private bool isMonitored;
        private ValueUnion? value;
        private WatchValueFormat selectedFormatter;
        private DataKind dataKind;
        private uint address;
        private uint length;
        private byte mask = 0xFF;
        private bool retain;
        #endregion

        #region Events

        /// <summary>
        /// Event triggered when a read gives a value different from the previous one
        /// </summary>
        public event EventHandler<WatchValue> ValueChanged;

        /// <summary>
        /// Event triggered on each value read
        /// </summary>
        public event EventHandler<WatchValue> ValueRead;
        #endregion

        #region Properties

        /// <summary>
        /// Target whose memory is watched
        /// </summary>
        public RuntimeTarget Target => target;

        /// <summary>
        /// Watched expression (the variable name)
        /// </summary>
        public string Expression
        {
            get { return expression; }
            set { SetProperty(ref expression, value); }
        }

        /// <summary>
        /// Indicates whether each value read is kept in <see cref="Values"/>
        /// </summary>
        public bool IsSampling
        {
            get { return isSampling; }
            set { SetProperty(ref isSampling, value); }
        }

        /// <summary>
        /// Format of <see cref="TextValue"/>
        /// </summary>
        public WatchValueFormat SelectedFormatter
        {
            get { return selectedFormatter; }
            set
            {
                if (SetProperty(ref selectedFormatter, value))
                    OnPropertyChanged(nameof(TextValue));
            }
        }

        /// <summary>
        /// Data kind of the value
        /// </summary>
        public DataKind DataKind => dataKind;

        /// <summary>
        /// Device address of the value
        /// </summary>
        public uint Address => address;

        /// <summary>
        /// Number of bytes of the value
        /// </summary>
        public uint Length => length;

        /// <summary>
        /// Indicates whether the value is in the retentive memory
        /// </summary>
        public bool Retain => retain;

        /// <summary>
        /// Number of items of the value (characters of a text)
        /// </summary>
        public virtual int Capacity => 1;

        /// <summary>
        /// Last value read (null before the first read)
        /// </summary>
        public ValueUnion? Value => value;

        /// <summary>
        /// Indicates whether the memory monitoring of the target reads the value
        /// </summary>
        public bool IsMonitored
        {
            get { return isMonitored; }
            set
            {
                if (SetProperty(ref isMonitored, value))
                {
                    if (value)
                        AddToMonitoring();
                    else
                        RemoveFromMonitoring();
                }
            }
        }

        /// <summary>
        /// Value as text in the <see cref="SelectedFormatter"/>; setting it writes the value (an invalid text sets the
        /// property error and writes nothing)
        /// </summary>
        public string TextValue
        {
            get { return GetTextValue(); }
            set
            {
                string error = value.TryParseValue(DataKind, out ValueUnion parsed);
                if (string.IsNullOrEmpty(error))
                    error = ValidateValue(parsed);
                SetPropertyError(nameof(TextValue), error);
                if (string.IsNullOrEmpty(error))
                    Write(parsed);
            }
        }

        /// <summary>
        /// Values read while <see cref="IsSampling"/> (the last <see cref="MaxValues"/>), oldest first
        /// </summary>
        public IList<WatchValue> Values
        {
            get
            {
                lock (valuesLock)
                    return values.ToList();
            }
        }

        /// <summary>
        /// Indicates whether the listeners are notified of the reads done outside the monitoring
        /// </summary>
        public bool NotifyAllRead { get; set; } = true;

        /// <summary>
        /// Indicates whether the value is a single bit
        /// </summary>
        public bool IsDigital => DataKind == DataKind.BOOL;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">Target whose memory is watched</param>
        protected RuntimeWatch(RuntimeTarget target)
        {
            this.target = target;
        }
        #endregion

        #region Abstract and virtual methods

        /// <summary>
        /// Method executed to return a clone of the watch
        /// </summary>
        /// <returns>Clone</returns>
        public abstract RuntimeWatch Clone();

        /// <summary>
        /// Method executed to update the memory layout of the watch from a target
        /// </summary>
        /// <param name="target">Target connection</param>
        public abstract void Update(RuntimeTarget target);

        /// <summary>
        /// Validates a value to write
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Validation error (null when valid)</returns>
        public virtual string ValidateValue(ValueUnion value)
        {
            return value.ValidateValue(DataKind, null, null, Capacity);
        }

        /// <summary>
        /// Method executed to return the watch value as string
        /// </summary>
        /// <returns>Text (null before the first read)</returns>
        public virtual string GetTextValue()
        {
            return FormatValue(SelectedFormatter);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Formats the last value read
        /// </summary>
        /// <param name="format">Format</param>
        /// <returns>Text (null before the first read)</returns>
        public string FormatValue(WatchValueFormat format)
        {
            ValueUnion? current = value;
            if (!current.HasValue)
                return null;
            bool integer = DataKind.MatchWith(DataKind.ALLINTTypes | DataKind.ALLUINTTypesBitString);
            if (!integer || format == WatchValueFormat.Default)
                return current.Value.ToText(DataKind);

            ulong raw = current.Value.ULINT;
            int bits = DataKind.GetSizeBit();
            if (bits < 64)
                raw &= (1UL << bits) - 1;
            if (format == WatchValueFormat.Hexadecimal)
                return "16#" + raw.ToString("X");
            return "2#" + Convert.ToString(unchecked((long)raw), 2);
        }

        /// <summary>
        /// Reads the value from the device
        /// </summary>
        /// <param name="val">Value read</param>
        /// <returns>True if the value was read</returns>
        public bool Read(out ValueUnion? val)
        {
            val = null;
            CommMemory memory = target?.Memory;
            if (memory is null || length == 0)
                return false;

            MemorySectionInfo readSection = new MemorySectionInfo(address, length, mask);
            if (!memory.ReadSection(readSection) || readSection.Data is null)
                return false;

            val = Decode(readSection.Data);
            OnValue(val, readSection.Time, NotifyAllRead);
            return true;
        }

        /// <summary>
        /// Writes a value to the device
        /// </summary>
        /// <param name="val">Value</param>
        /// <returns>True if the value was written</returns>
        public bool Write(ValueUnion val)
        {
            CommMemory memory = target?.Memory;
            if (memory is null || length == 0 || !string.IsNullOrEmpty(ValidateValue(val)))
                return false;

            MemorySectionInfo writeSection = new MemorySectionInfo(address, length, mask) { Data = Encode(val) };
            return memory.WriteSection(writeSection);
        }

        /// <summary>
        /// Sets (or clears, with a null or empty error) the validation error of a property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <param name="error">Error message</param>
        public void SetPropertyError(string propertyName, string error)
        {
            lock (errors)
            {
                if (string.IsNullOrEmpty(error))
                    errors.Remove(propertyName);
                else
                    errors[propertyName] = error;
            }
        }

        /// <summary>
        /// Validation error of a property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>Error message (null when the property is valid)</returns>
        public string GetPropertyError(string propertyName)
        {
            lock (errors)
                return errors.TryGetValue(propertyName, out string error) ? error : null;
        }

        /// <summary>
        /// Name of the watched expression
        /// </summary>
        /// <returns>Expression</returns>
        public override string ToString()
        {
            return Expression;
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Sets where the value is in the memory of a target; a monitored watch moves its monitoring there
        /// </summary>
        /// <param name="target">Target connection</param>
        /// <param name="expression">Watched expression</param>
        /// <param name="dataKind">Data kind of the value</param>
        /// <param name="length">Number of bytes</param>
        /// <param name="address">Device address</param>
        /// <param name="bit">Bit of a BOOL, counted from the address</param>
        /// <param name="retain">True when the value is in the retentive memory</param>
        protected void UpdateLayout(RuntimeTarget target, string expression, DataKind dataKind, uint length, uint address, uint bit, bool retain)
        {
            RemoveFromMonitoring();
            if (section is object)
                section.DataChanged -= OnSectionDataChanged;

            this.target = target;
            Expression = expression;
            this.dataKind = dataKind;
            this.retain = retain;
            if (dataKind == DataKind.BOOL)
            {
                this.address = address + bit / 8;
                this.length = 1;
                mask = (byte)(1 << (int)(bit % 8));
            }
            else
            {
                this.address = address;
                this.length = length;
                mask = 0xFF;
            }

            section = new MemorySectionInfo(this.address, this.length, mask);
            section.DataChanged += OnSectionDataChanged;
            if (IsMonitored)
                AddToMonitoring();
        }

        /// <summary>
        /// Stops the monitoring of the value
        /// </summary>
        protected override void OnDispose()
        {
            RemoveFromMonitoring();
            if (section is object)
                section.DataChanged -= OnSectionDataChanged;
            base.OnDispose();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Adds the value to the memory monitoring of the target
        /// </summary>
        private void AddToMonitoring()
        {
            CommMemory memory = target?.Memory;
            if (memory is object && section is object && length != 0 && !memory.ContainsReadSection(section))
                memory.AddReadSection(section);
        }

        /// <summary>
        /// Removes the value from the memory monitoring of the target
        /// </summary>
        private void RemoveFromMonitoring()
        {
            CommMemory memory = target?.Memory;
            if (memory is object && section is object)
                memory.RemoveReadSection(section);
        }

        /// <summary>
        /// Method executed when the monitoring reads the value
        /// </summary>
        private void OnSectionDataChanged(object sender, MemorySectionInfo.DataChangedEventArgs e)
        {
            if (e.Data is null)
                return;
            OnValue(Decode(e.Data), e.Time, true);
        }

        /// <summary>
        /// Keeps a value read and notifies it
        /// </summary>
        private void OnValue(ValueUnion? read, DateTime time, bool notify)
        {
            WatchValue watchValue = new WatchValue(time, read);
            if (IsSampling)
            {
                lock (valuesLock)
                {
                    values.Add(watchValue);
                    if (values.Count > MaxValues)
                        values.RemoveRange(0, values.Count - MaxValues);
                }
            }

            ValueUnion? previous = value;
            value = read;
            bool changed = previous.HasValue != read.HasValue || (read.HasValue && !read.Value.Equals(previous.Value));
            if (changed)
                OnPropertyChanged(nameof(TextValue));
            if (!notify)
                return;
            ValueRead?.Invoke(this, watchValue);
            if (changed)
                ValueChanged?.Invoke(this, watchValue);
        }

        /// <summary>
        /// Reads a value from its memory bytes
        /// </summary>
        private ValueUnion? Decode(byte[] data)
        {
            return data.Length == 0 ? (ValueUnion?)null : DataTypeConverter.FromBytes(data, DataKind, mask);
        }

        /// <summary>
        /// Writes a value as its memory bytes
        /// </summary>
        private byte[] Encode(ValueUnion val)
        {
            return DataTypeConverter.ToBytes(val, DataKind, (int)length, mask);
        }
        #endregion
    }
}
