using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Watch of a parameter that a device exposes over Modbus: the layout gives the kind of item (<see cref="ModbusKind"/>),
    /// its address, the bit of a BOOL kept in a register, the number of characters of a text, the byte order, and the
    /// factor and increment of a real kept as a scaled integer. While monitored, the <see cref="ModbusManager"/> reads it.
    /// </summary>
    public class ModbusWatch : NotificableEntity, IWatch
    {
        /// <summary>Number of samples kept in <see cref="Values"/>.</summary>
        public const int MaxValues = 3600;

        private readonly object valuesLock = new object();
        private readonly List<WatchValue> values = new List<WatchValue>();
        private bool isMonitored;
        private ValueUnion? value;
        private string error;

        /// <param name="manager">The manager that reads and writes the value.</param>
        /// <param name="parameterInfo">The parameter (name, data kind, limits).</param>
        /// <param name="layoutInfo">Where the device keeps it.</param>
        /// <param name="priority">How often the monitoring reads it.</param>
        public ModbusWatch(ModbusManager manager, ParameterInfo parameterInfo, ParameterLayoutInfo layoutInfo, ModbusParameterPriority priority = default)
        {
            Manager = manager ?? throw new ArgumentNullException(nameof(manager));
            ParameterInfo = parameterInfo ?? throw new ArgumentNullException(nameof(parameterInfo));
            LayoutInfo = layoutInfo ?? throw new ArgumentNullException(nameof(layoutInfo));
            Priority = priority;
            Kind = Enum.IsDefined(typeof(ModbusKind), layoutInfo.Kind) ? (ModbusKind)layoutInfo.Kind : ModbusKind.HoldingRegister;
            Address = (ushort)layoutInfo.Offset;
            Count = (ushort)GetCount();
        }

        public event EventHandler<WatchValue> ValueChanged;

        public event EventHandler<WatchValue> ValueRead;

        public ModbusManager Manager { get; }

        public ParameterInfo ParameterInfo { get; }

        public ParameterLayoutInfo LayoutInfo { get; }

        public ModbusParameterPriority Priority { get; set; }

        /// <summary>The kind of item the value is kept in.</summary>
        public ModbusKind Kind { get; }

        /// <summary>The address of the first item.</summary>
        public ushort Address { get; }

        /// <summary>The number of registers (or bits) the value takes.</summary>
        public ushort Count { get; }

        public DataKind DataKind => ParameterInfo.DataKind;

        /// <summary>Number of characters of a text (1 otherwise).</summary>
        public int Capacity => IsText ? Math.Max(1, LayoutInfo.Dimension) : 1;

        public bool IsDigital => DataKind == DataKind.BOOL;

        /// <summary>Last value read (null before the first read or after a refused one).</summary>
        public ValueUnion? Value => value;

        /// <summary>Why the last read or write failed (null when it did not).</summary>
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
                        Manager.Register(this);
                    else
                        Manager.Unregister(this);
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
                    parseError = ValidateValue(parsed);
                Error = string.IsNullOrEmpty(parseError) ? null : parseError;
                if (Error == null)
                    Write(parsed);
            }
        }

        public IList<WatchValue> Values
        {
            get
            {
                lock (valuesLock)
                    return values.ToList();
            }
        }

        /// <summary>Whether <see cref="Values"/> keeps each value read.</summary>
        public bool IsSampling { get; set; } = true;

        public bool NotifyAllRead { get; set; } = true;

        private bool IsText => DataKind.MatchWith(DataKind.STRING | DataKind.WSTRING);

        private bool IsBitKind => Kind == ModbusKind.CoilStatus || Kind == ModbusKind.InputStatus;

        private bool IsScaled => DataKind.MatchWith(DataKind.ALLREALTypes) && (LayoutInfo.Factor != 1f || LayoutInfo.Increment != 0);

        /// <summary>Checks a value against the data kind, the parameter's limits and the capacity; null when valid.</summary>
        public string ValidateValue(ValueUnion candidate)
            => candidate.ValidateValue(DataKind, ParseLimit(ParameterInfo.Min), ParseLimit(ParameterInfo.Max), Capacity);

        /// <summary>Whether the commands the device supports can read this value.</summary>
        public bool IsReadable(ModbusManager manager) => IsBitKind ? manager.CanReadCoils : manager.CanReadRegisters;

        public bool Read(out ValueUnion? val)
        {
            val = null;
            ushort[] read;
            try
            {
                read = Manager.Read(Kind, Address, Count);
            }
            catch (ModbusManager.ModbusCommunicationException e)
            {
                Error = e.Message;
                return false;
            }
            if (read == null)
                return false;

            val = Decode(read);
            OnValue(val, DateTime.Now, NotifyAllRead);
            return true;
        }

        public bool Write(ValueUnion val)
        {
            if (!string.IsNullOrEmpty(ValidateValue(val)))
                return false;

            try
            {
                ushort[] items;
                if (!IsBitKind && DataKind == DataKind.BOOL)
                {
                    // a bit of a register: keep the other bits
                    ushort[] current = Manager.Read(Kind, Address, 1);
                    if (current == null)
                        return false;
                    ushort mask = (ushort)(1 << (int)(LayoutInfo.Bit % 16));
                    items = new[] { val.BOOL ? (ushort)(current[0] | mask) : (ushort)(current[0] & ~mask) };
                }
                else
                {
                    items = Encode(val);
                }

                bool written = Manager.Write(Kind, Address, items);
                Error = written ? null : $"The device refused the value of {ParameterInfo.Name}";
                return written;
            }
            catch (ModbusManager.ModbusCommunicationException e)
            {
                Error = e.Message;
                return false;
            }
        }

        /// <summary>Takes the items the monitoring read (null when the device refused them).</summary>
        internal void OnRead(ushort[] items, DateTime time)
        {
            if (items == null || items.Length < Count)
            {
                Error = $"The device refused to read {ParameterInfo.Name}";
                return;
            }
            Error = null;
            OnValue(Decode(items), time, true);
        }

        public override string ToString() => ParameterInfo.Name;

        protected override void OnDispose()
        {
            IsMonitored = false;
            base.OnDispose();
        }

        private int GetCount()
        {
            if (IsBitKind || DataKind == DataKind.BOOL)
                return 1;
            if (IsText)
                return (Capacity * (DataKind == DataKind.WSTRING ? 2 : 1) + 1) / 2;
            if (IsScaled)
                return Math.Max(1, Math.Min(4, LayoutInfo.Dimension));
            return Math.Max(1, (DataKind.GetSizeBit() + 15) / 16);
        }

        private void OnValue(ValueUnion? read, DateTime time, bool notify)
        {
            var watchValue = new WatchValue(time, read);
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

        /// <summary>The bytes of the registers, most significant first, in the layout's byte order.</summary>
        private byte[] ToBigEndian(ushort[] items)
        {
            IEnumerable<ushort> words = LayoutInfo.Endianness == Endianness.SwapBytesByWord || LayoutInfo.Endianness == Endianness.LittleEndian ? Enumerable.Reverse(items) : items;
            bool swapBytes = LayoutInfo.Endianness == Endianness.LittleEndian || LayoutInfo.Endianness == Endianness.LittleEndianSwapBytesByWord;
            return words.SelectMany(w => swapBytes ? new[] { (byte)w, (byte)(w >> 8) } : new[] { (byte)(w >> 8), (byte)w }).ToArray();
        }

        /// <summary>The registers of big-endian bytes, in the layout's byte order (the inverse of <see cref="ToBigEndian"/>).</summary>
        private ushort[] FromBigEndian(byte[] bytes)
        {
            bool swapBytes = LayoutInfo.Endianness == Endianness.LittleEndian || LayoutInfo.Endianness == Endianness.LittleEndianSwapBytesByWord;
            IEnumerable<ushort> words = Enumerable.Range(0, bytes.Length / 2)
                .Select(i => swapBytes ? (ushort)(bytes[2 * i + 1] << 8 | bytes[2 * i]) : (ushort)(bytes[2 * i] << 8 | bytes[2 * i + 1]));
            return (LayoutInfo.Endianness == Endianness.SwapBytesByWord || LayoutInfo.Endianness == Endianness.LittleEndian ? words.Reverse() : words).ToArray();
        }

        private ValueUnion? Decode(ushort[] items)
        {
            if (IsBitKind)
                return new ValueUnion(items[0] != 0);
            if (DataKind == DataKind.BOOL)
                return new ValueUnion((items[0] >> (int)(LayoutInfo.Bit % 16) & 1) != 0);

            if (IsText)
            {
                // texts go in reading order, the first character in the high byte unless the layout is little-endian
                bool swapBytes = LayoutInfo.Endianness == Endianness.LittleEndian || LayoutInfo.Endianness == Endianness.LittleEndianSwapBytesByWord;
                byte[] text = items.Take(Count).SelectMany(w => swapBytes ? new[] { (byte)w, (byte)(w >> 8) } : new[] { (byte)(w >> 8), (byte)w }).ToArray();
                return new ValueUnion(DataKind == DataKind.WSTRING ? DataTypeConverter.ReadText(text, Encoding.BigEndianUnicode, 2) : DataTypeConverter.ReadText(text, Encoding.UTF8, 1));
            }

            byte[] bytes = ToBigEndian(items.Take(Count).ToArray());
            ulong raw = bytes.Aggregate(0UL, (acc, b) => acc << 8 | b);
            int bits = bytes.Length * 8;

            if (IsScaled)
                return new ValueUnion(SignExtend(raw, bits) * LayoutInfo.Factor + LayoutInfo.Increment);
            if (DataKind == DataKind.REAL)
                return new ValueUnion((double)BitConverter.ToSingle(BitConverter.GetBytes((uint)raw), 0));
            if (DataKind == DataKind.LREAL)
                return new ValueUnion(BitConverter.Int64BitsToDouble(unchecked((long)raw)));

            int kindBits = DataKind.GetSizeBit();
            if (kindBits > 0 && kindBits < bits)
            {
                raw &= (1UL << kindBits) - 1;
                bits = kindBits;
            }
            if (DataKind.MatchWith(DataKind.ALLINTTypes))
                return new ValueUnion(SignExtend(raw, bits));
            return new ValueUnion(raw);
        }

        private ushort[] Encode(ValueUnion val)
        {
            if (IsBitKind)
                return new[] { val.BOOL ? (ushort)1 : (ushort)0 };

            if (IsText)
            {
                bool wide = DataKind == DataKind.WSTRING;
                byte[] text = (wide ? Encoding.BigEndianUnicode : Encoding.UTF8).GetBytes(val.STRING ?? string.Empty);
                byte[] bytes = new byte[Count * 2];
                Array.Copy(text, bytes, Math.Min(text.Length, Math.Max(0, bytes.Length - (wide ? 2 : 1))));
                bool swapBytes = LayoutInfo.Endianness == Endianness.LittleEndian || LayoutInfo.Endianness == Endianness.LittleEndianSwapBytesByWord;
                return Enumerable.Range(0, Count).Select(i => swapBytes ? (ushort)(bytes[2 * i + 1] << 8 | bytes[2 * i]) : (ushort)(bytes[2 * i] << 8 | bytes[2 * i + 1])).ToArray();
            }

            ulong raw;
            if (IsScaled)
                raw = unchecked((ulong)(long)Math.Round((val.LREAL - LayoutInfo.Increment) / LayoutInfo.Factor));
            else if (DataKind == DataKind.REAL)
                raw = BitConverter.ToUInt32(BitConverter.GetBytes(val.REAL), 0);
            else if (DataKind == DataKind.LREAL)
                raw = unchecked((ulong)BitConverter.DoubleToInt64Bits(val.LREAL));
            else if (DataKind.MatchWith(DataKind.ALLINTTypes))
                raw = unchecked((ulong)val.LINT);
            else
                raw = val.ULINT;

            byte[] big = Enumerable.Range(0, Count * 2).Select(i => (byte)(raw >> (8 * (Count * 2 - 1 - i)))).ToArray();
            return FromBigEndian(big);
        }

        private static long SignExtend(ulong raw, int bits)
        {
            if (bits >= 64)
                return unchecked((long)raw);
            int shift = 64 - bits;
            return unchecked((long)(raw << shift)) >> shift;
        }

        private static double? ParseLimit(string text)
            => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double limit) ? limit : (double?)null;
    }
}
