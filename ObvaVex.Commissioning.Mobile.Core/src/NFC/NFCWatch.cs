using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;
using ObvaVex.Components.Entities;
using ObvaVex.Targeting;
using ObvaVex.Targeting.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.NFC
{
    /// <summary>
    /// Watch of a parameter in the data area of the NFC tag image that a <see cref="BaseNFCManager"/> keeps. Its
    /// <see cref="NFCMemorySection"/> sits at the layout's offset (and bit, for a BOOL) and spans the size of the data
    /// kind times the layout's dimension (a string takes one byte per character, two for a wide string); multi-byte
    /// values follow the layout's endianness. While monitored, each data read of the manager gives a new value.
    /// A write changes the section in the image and marks it to be written with the manager's next write request.
    /// </summary>
    public class NFCWatch : NotificableEntity, IWatch
    {
        private readonly object valuesLock = new object();
        private readonly List<WatchValue> values = new List<WatchValue>();
        private readonly BaseNFCManager nfcManager;
        private readonly ParameterInfo parameterInfo;
        private readonly NFCMemorySection section;
        private readonly Endianness endianness;
        private readonly int capacity;
        private bool isMonitored;
        private bool hasData;
        private ValueUnion? value;

        /// <summary>Number of samples kept in <see cref="Values"/>.</summary>
        public const int MaxValues = 3600;

        /// <summary>Occurs when a read gives a value different from the previous one.</summary>
        public event EventHandler<WatchValue> ValueChanged;

        /// <summary>Occurs on each value read.</summary>
        public event EventHandler<WatchValue> ValueRead;

        /// <summary>
        /// Creates the watch of a parameter.
        /// </summary>
        /// <param name="nfcManager">Manager whose tag image holds the value.</param>
        /// <param name="parameterInfo">Parameter (name, data kind, limits).</param>
        /// <param name="layoutInfo">Position of the parameter in the data area.</param>
        public NFCWatch(BaseNFCManager nfcManager, ParameterInfo parameterInfo, ParameterLayoutInfo layoutInfo)
        {
            this.nfcManager = nfcManager ?? throw new ArgumentNullException(nameof(nfcManager));
            this.parameterInfo = parameterInfo ?? throw new ArgumentNullException(nameof(parameterInfo));
            if (layoutInfo == null)
                throw new ArgumentNullException(nameof(layoutInfo));

            endianness = layoutInfo.Endianness;
            capacity = Math.Max(layoutInfo.Dimension, 1);
            uint bitSize;
            if (DataKind == DataKind.BOOL)
                bitSize = 1;
            else if (DataKind.MatchWith(DataKind.STRING | DataKind.CHAR))
                bitSize = (uint)(8 * capacity);
            else if (DataKind.MatchWith(DataKind.WSTRING | DataKind.WCHAR))
                bitSize = (uint)(16 * capacity);
            else
                bitSize = (uint)(DataKind.GetSizeBit() * capacity);
            uint bit = DataKind == DataKind.BOOL ? layoutInfo.Bit : 0;
            section = new NFCMemorySection(parameterInfo.Name, layoutInfo.Offset + bit / 8, bit % 8, bitSize);
        }

        /// <summary>Section of the data area that holds the value.</summary>
        public NFCMemorySection Section => section;

        /// <summary>Data kind of the value.</summary>
        public DataKind DataKind => parameterInfo.DataKind;

        /// <summary>Number of items of the value (characters of a text).</summary>
        public int Capacity => DataKind.MatchWith(DataKind.STRING | DataKind.WSTRING) ? capacity : 1;

        /// <summary>Whether the value is a single bit.</summary>
        public bool IsDigital => DataKind == DataKind.BOOL;

        /// <summary>Whether the listeners are notified of reads done outside the monitoring.</summary>
        public bool NotifyAllRead { get; set; } = true;

        /// <summary>Last value read or written (null before the first).</summary>
        public ValueUnion? Value => value;

        /// <summary>
        /// Whether the manager's reads give values to this watch (the section is added to, or removed from, the
        /// manager's sections).
        /// </summary>
        public bool IsMonitored
        {
            get { return isMonitored; }
            set
            {
                if (!SetProperty(ref isMonitored, value))
                    return;
                if (value)
                {
                    nfcManager.AddSection(section);
                    nfcManager.NfcReadDataCompleted += OnNfcReadDataCompleted;
                }
                else
                {
                    nfcManager.NfcReadDataCompleted -= OnNfcReadDataCompleted;
                    nfcManager.RemoveSection(section);
                }
            }
        }

        /// <summary>Value as text; setting it writes the value (an invalid text writes nothing).</summary>
        public string TextValue
        {
            get { return value?.ToText(DataKind); }
            set
            {
                string error = value.TryParseValue(DataKind, out ValueUnion parsed);
                if (string.IsNullOrEmpty(error))
                    Write(parsed);
            }
        }

        /// <summary>Values read, oldest first (the last <see cref="MaxValues"/>).</summary>
        public IList<WatchValue> Values
        {
            get
            {
                lock (valuesLock)
                    return values.ToList();
            }
        }

        /// <summary>
        /// Reads the value from the tag image (what the last data read of the manager, or a write, left in it).
        /// </summary>
        /// <param name="val">Value.</param>
        /// <returns><c>true</c> if the image holds a value.</returns>
        public bool Read(out ValueUnion? val)
        {
            val = null;
            if (!hasData || section.Memory == null || section.Memory.Length == 0)
                return false;
            val = Decode(section.Memory);
            OnValue(val, NotifyAllRead);
            return true;
        }

        /// <summary>
        /// Writes a value into the tag image and marks its section to be written with the next write request.
        /// </summary>
        /// <param name="val">Value.</param>
        /// <returns><c>true</c> if the value is valid and was put in the image.</returns>
        public bool Write(ValueUnion val)
        {
            double? min = ParseLimit(parameterInfo.Min);
            double? max = ParseLimit(parameterInfo.Max);
            if (!string.IsNullOrEmpty(val.ValidateValue(DataKind, min, max, Capacity)))
                return false;

            byte[] memory = Encode(val);
            section.Memory = memory;
            hasData = true;
            nfcManager.AddSection(section);
            nfcManager.AddWriteSection(section);

            ValueUnion? previous = value;
            value = Decode(memory);
            if (!previous.Equals(value))
                OnPropertyChanged(nameof(TextValue));
            return true;
        }

        /// <summary>The parameter name.</summary>
        public override string ToString() => parameterInfo.Name;

        /// <summary>Leaves the monitoring.</summary>
        protected override void OnDispose()
        {
            IsMonitored = false;
            base.OnDispose();
        }

        private void OnNfcReadDataCompleted(object sender, byte[] data)
        {
            if (data == null || section.Memory == null || section.Memory.Length == 0)
                return;
            hasData = true;
            OnValue(Decode(section.Memory), true);
        }

        private void OnValue(ValueUnion? read, bool notify)
        {
            var watchValue = new WatchValue(DateTime.Now, read, section.Memory);
            lock (valuesLock)
            {
                values.Add(watchValue);
                if (values.Count > MaxValues)
                    values.RemoveRange(0, values.Count - MaxValues);
            }

            ValueUnion? previous = value;
            value = read;
            bool changed = !previous.Equals(read);
            if (changed)
                OnPropertyChanged(nameof(TextValue));
            if (!notify)
                return;
            ValueRead?.Invoke(this, watchValue);
            if (changed)
                ValueChanged?.Invoke(this, watchValue);
        }

        private static double? ParseLimit(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double limit) ? limit : (double?)null;
        }

        /// <summary>The bytes of a number in little-endian order, from the tag's order.</summary>
        private byte[] ToLittleEndian(byte[] data)
        {
            var result = (byte[])data.Clone();
            if (result.Length < 2)
                return result;
            switch (endianness)
            {
                case Endianness.BigEndian:
                    Array.Reverse(result);
                    break;
                case Endianness.SwapBytesByWord:
                    // CDAB: words low first, each word big-endian.
                    for (int i = 0; i + 1 < result.Length; i += 2)
                        (result[i], result[i + 1]) = (result[i + 1], result[i]);
                    break;
                case Endianness.LittleEndianSwapBytesByWord:
                    // BADC: words high first, each word little-endian.
                    var words = new byte[result.Length];
                    int count = result.Length / 2;
                    for (int w = 0; w < count; w++)
                        Array.Copy(result, w * 2, words, (count - 1 - w) * 2, 2);
                    result = words;
                    break;
            }
            return result;
        }

        /// <summary>The bytes of a number in the tag's order, from little-endian order (the inverse of <see cref="ToLittleEndian"/>).</summary>
        private byte[] FromLittleEndian(byte[] data)
        {
            // Each of the four orders is its own inverse.
            return ToLittleEndian(data);
        }

        private ValueUnion? Decode(byte[] data)
        {
            bool number = !DataKind.MatchWith(DataKind.BOOL | DataKind.STRING | DataKind.CHAR | DataKind.WSTRING | DataKind.WCHAR);
            return DataTypeConverter.FromBytes(number ? ToLittleEndian(data) : data, DataKind, BitMask);
        }

        private byte[] Encode(ValueUnion val)
        {
            byte[] data = DataTypeConverter.ToBytes(val, DataKind, section.Memory?.Length > 0 ? section.Memory.Length : 1, BitMask);
            bool number = !DataKind.MatchWith(DataKind.BOOL | DataKind.STRING | DataKind.CHAR | DataKind.WSTRING | DataKind.WCHAR);
            return number ? FromLittleEndian(data) : data;
        }

        private byte BitMask => (byte)(1 << (int)(section.BitOffset % 8));
    }
}
