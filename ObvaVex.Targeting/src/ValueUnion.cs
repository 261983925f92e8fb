/*
 * Holds one value tagged by the kind it was built from and converts it on demand to each device
 * data kind. The typed properties do the conversions, ToValue and ToText choose one of them from a
 * DataKind, and ValidateValue checks the value against the limits of a kind. Text is parsed with
 * the invariant culture, and text that cannot be parsed reads as zero or false.
 */
using System;
using System.Globalization;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Resources;

namespace ObvaVex
{
    /// <summary>
    /// A value of any <see cref="DataKind"/>: a boolean, a signed or unsigned integer, a floating point number or a text.
    /// Each typed property gives the value converted to that type, as a device variable of that kind would hold it.
    /// </summary>
    public struct ValueUnion : IEquatable<ValueUnion>
    {
        /// <summary>
        /// Tells which field holds the live value; a default instance is Nothing with zero bits.
        /// </summary>
        private enum Holds : byte { Nothing, Boolean, Signed, Unsigned, Real, Text }

        private readonly Holds holds;
        /// <summary>
        /// Holds booleans as 1 or 0, signed values in two's complement and unsigned values as they
        /// are.
        /// </summary>
        private readonly ulong bits;
        private readonly double real;
        private readonly string text;

        public ValueUnion(bool value) : this(Holds.Boolean, value ? 1UL : 0UL, 0, null) { }
        public ValueUnion(long value) : this(Holds.Signed, unchecked((ulong)value), 0, null) { }
        public ValueUnion(ulong value) : this(Holds.Unsigned, value, 0, null) { }
        public ValueUnion(double value) : this(Holds.Real, 0, value, null) { }
        public ValueUnion(string value) : this(Holds.Text, 0, 0, value) { }

        private ValueUnion(Holds holds, ulong bits, double real, string text)
        {
            this.holds = holds;
            this.bits = bits;
            this.real = real;
            this.text = text;
        }

        /// <summary>
        /// Text is read through DataTypeConverter.TryParseBool, so text it cannot parse gives
        /// false.
        /// </summary>
        public bool BOOL => holds == Holds.Real ? real != 0 : holds == Holds.Text ? ParseBool(text) : bits != 0;
        /// <summary>
        /// Narrow integer kinds wrap rather than fail: a LINT of 300 gives a SINT of 44.
        /// </summary>
        public sbyte SINT => unchecked((sbyte)LINT);
        public short INT => unchecked((short)LINT);
        public int DINT => unchecked((int)LINT);
        /// <summary>
        /// An unsigned value above long.MaxValue wraps negative, so ULINT 18446744073709551615
        /// reads as LINT -1.
        /// </summary>
        public long LINT => holds == Holds.Real ? (long)real : holds == Holds.Text ? (long)ParseDouble(text) : unchecked((long)bits);
        public byte USINT => unchecked((byte)ULINT);
        public ushort UINT => unchecked((ushort)ULINT);
        public uint UDINT => unchecked((uint)ULINT);
        /// <summary>
        /// A real or a parsed text is truncated to long first, so -1.0 reads as
        /// 18446744073709551615.
        /// </summary>
        public ulong ULINT => holds == Holds.Real ? unchecked((ulong)(long)real) : holds == Holds.Text ? unchecked((ulong)(long)ParseDouble(text)) : bits;
        public float REAL => (float)LREAL;
        /// <summary>
        /// A signed value is reinterpreted as long, so -1 gives -1.0 rather than a huge positive
        /// number.
        /// </summary>
        public double LREAL => holds == Holds.Real ? real : holds == Holds.Signed ? unchecked((long)bits) : holds == Holds.Text ? ParseDouble(text) : bits;
        /// <summary>A TIME in milliseconds.</summary>
        public uint TIME => UDINT;
        /// <summary>A DATE in seconds since 1970-01-01.</summary>
        public uint DATE => UDINT;
        public string STRING => holds == Holds.Text ? text : ToText(KindHeld);

        private DataKind KindHeld
        {
            get
            {
                switch (holds)
                {
                    case Holds.Boolean: return DataKind.BOOL;
                    case Holds.Signed: return DataKind.LINT;
                    case Holds.Unsigned: return DataKind.ULINT;
                    case Holds.Real: return DataKind.LREAL;
                    default: return DataKind.STRING;
                }
            }
        }

        /// <summary>The value as a variable of <paramref name="kind"/> holds it, converted to <typeparamref name="T"/>.</summary>
        public T ToValue<T>(DataKind kind)
        {
            object value;
            // The narrow tests come first and the broad unsigned mask last, so a kind caught
            // earlier never reaches it. REAL is rounded to single precision first.
            if (kind.MatchWith(DataKind.BOOL))
                value = BOOL;
            else if (kind.MatchWith(DataKind.ALLREALTypes))
                value = kind == DataKind.REAL ? (double)REAL : LREAL;
            else if (kind.MatchWith(DataKind.ALLINTTypes))
                value = ToSigned(kind);
            else if (kind.MatchWith(DataKind.ALMOSTALL | DataKind.CHAR | DataKind.WCHAR))
                value = ToUnsigned(kind);
            else
                value = STRING;

            if (value is T typed)
                return typed;
            // Text for a bool goes through the same parsing as BOOL rather than through Convert.
            if (typeof(T) == typeof(bool) && value is string boolText)
                return (T)(object)ParseBool(boolText);
            // Convert.ChangeType throws when the value cannot become T.
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>The value written as text for a variable of <paramref name="kind"/>; <see cref="DataTypeConverter.TryParseValue"/> reads it back.</summary>
        public string ToText(DataKind kind)
        {
            if (kind.MatchWith(DataKind.BOOL))
                return BOOL ? "TRUE" : "FALSE";
            if (kind.MatchWith(DataKind.ALLREALTypes))
                return kind == DataKind.REAL ? REAL.ToString("R", CultureInfo.InvariantCulture) : LREAL.ToString("R", CultureInfo.InvariantCulture);
            if (kind.MatchWith(DataKind.ALLINTTypes))
                return ToSigned(kind).ToString(CultureInfo.InvariantCulture);
            if (kind.MatchWith(DataKind.ALMOSTALL | DataKind.CHAR | DataKind.WCHAR))
                return ToUnsigned(kind).ToString(CultureInfo.InvariantCulture);
            return holds == Holds.Text ? text : ToText(KindHeld);
        }

        /// <summary>Checks the value against the limits of <paramref name="kind"/>, the optional <paramref name="min"/> and <paramref name="max"/> and, for a text, the <paramref name="capacity"/>; null when it is valid, else the reason.</summary>
        public string ValidateValue(DataKind kind, double? min, double? max, int capacity)
        {
            // A null text counts as length 0.
            if (kind.MatchWith(DataKind.STRING | DataKind.WSTRING))
                return (STRING?.Length ?? 0) > capacity ? TargetingStrings.TooMuchLong : null;
            if (kind.MatchWith(DataKind.BOOL) || !kind.MatchWith(DataKind.ALMOSTALL))
                return null;

            double value = LREAL;
            // A fractional real is rejected for an integer kind: 2.5 for an INT fails before the
            // limits are checked.
            if (holds == Holds.Real && !kind.MatchWith(DataKind.ALLREALTypes) && Math.Truncate(value) != value)
                return TargetingStrings.InvalidValue;
            if (!kind.MatchWith(DataKind.ALLREALTypes) && DataTypeConverter.TryGetLimits(kind, out double low, out double high) && (value < low || value > high))
                return TargetingStrings.InvalidValue;
            if (min.HasValue && value < min.Value)
                return TargetingStrings.MinimumValue + " = " + min.Value.ToString(CultureInfo.InvariantCulture);
            if (max.HasValue && value > max.Value)
                return TargetingStrings.MaximumValue + " = " + max.Value.ToString(CultureInfo.InvariantCulture);
            return null;
        }

        private long ToSigned(DataKind kind)
        {
            switch (kind)
            {
                case DataKind.SINT: return SINT;
                case DataKind.INT: return INT;
                case DataKind.DINT: return DINT;
                default: return LINT;
            }
        }

        private ulong ToUnsigned(DataKind kind)
        {
            // Unsigned kinds are cut to their bit width, and any width other than 8, 16 or 32
            // keeps all 64 bits.
            switch (kind.GetSizeBit())
            {
                case 8: return USINT;
                case 16: return UINT;
                case 32: return UDINT;
                default: return ULINT;
            }
        }

        private static bool ParseBool(string value)
        {
            return DataTypeConverter.TryParseBool(value, out bool result) && result;
        }

        private static double ParseDouble(string value)
        {
            // Null or unparsable text gives 0.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : 0;
        }

        public bool Equals(ValueUnion other)
        {
            // When either value is text, the text forms are compared ordinally.
            if (holds == Holds.Text || other.holds == Holds.Text)
                return string.Equals(STRING, other.STRING);
            // Real 5.0 equals Signed 5.
            if (holds == Holds.Real || other.holds == Holds.Real)
                return LREAL.Equals(other.LREAL);
            // Same bits are equal across kinds only when the top bit is clear, so Signed 5 equals
            // Unsigned 5, but Signed -1 does not equal Unsigned 18446744073709551615.
            return bits == other.bits && (holds == other.holds || (long)bits >= 0);
        }

        public override bool Equals(object obj) => obj is ValueUnion other && Equals(other);

        /// <summary>
        /// Non-text values hash their LREAL, so the values that Equals matches across kinds share a
        /// hash.
        /// </summary>
        public override int GetHashCode() => holds == Holds.Text ? (text?.GetHashCode() ?? 0) : LREAL.GetHashCode();

        public override string ToString() => ToText(KindHeld);
    }
}
