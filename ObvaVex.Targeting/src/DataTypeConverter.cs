using System;
using System.Globalization;
using System.Text;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Resources;

namespace ObvaVex
{
    /// <summary>Reads values of a <see cref="DataKind"/> from text.</summary>
    public static class DataTypeConverter
    {
        /// <summary>
        /// Parses <paramref name="text"/> as a value of <paramref name="kind"/>: TRUE/FALSE or 1/0 for BOOL, a decimal or
        /// 16#-prefixed hexadecimal integer, a floating point number with a dot, a text as it is or between single quotes. Returns null or empty when it succeeds,
        /// else the reason it failed.
        /// </summary>
        public static string TryParseValue(this string text, DataKind kind, out ValueUnion value)
        {
            value = new ValueUnion();
            if (text == null)
                return TargetingStrings.InvalidValue;

            if (kind.MatchWith(DataKind.STRING | DataKind.WSTRING))
            {
                // A text literal comes quoted ('Pump A'): the quotes are not part of the value.
                bool quoted = text.Length > 1 && text[0] == '\'' && text[text.Length - 1] == '\'';
                value = new ValueUnion(quoted ? text.Substring(1, text.Length - 2) : text);
                return null;
            }

            string trimmed = text.Trim();
            if (kind.MatchWith(DataKind.BOOL))
            {
                if (!TryParseBool(trimmed, out bool boolValue))
                    return TargetingStrings.InvalidValue;
                value = new ValueUnion(boolValue);
                return null;
            }

            if (kind.MatchWith(DataKind.ALLREALTypes))
            {
                if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out double real))
                    return TargetingStrings.InvalidValue;
                value = new ValueUnion(real);
                return null;
            }

            bool signed = kind.MatchWith(DataKind.ALLINTTypes);
            if (trimmed.StartsWith("16#", StringComparison.Ordinal))
            {
                if (!ulong.TryParse(trimmed.Substring(3).Replace("_", ""), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out ulong hex))
                    return TargetingStrings.InvalidValue;
                value = signed ? new ValueUnion(unchecked((long)hex)) : new ValueUnion(hex);
                return null;
            }

            if (!double.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out double number)
                || (TryGetLimits(kind, out double low, out double high) && (number < low || number > high)))
                return TargetingStrings.InvalidValue;

            if (signed)
                value = new ValueUnion(long.Parse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture));
            else
                value = new ValueUnion(ulong.Parse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture));
            return null;
        }

        /// <summary>
        /// The value of a variable of <paramref name="kind"/> held little-endian in <paramref name="data"/>: for a BOOL the
        /// bits of the first byte that <paramref name="mask"/> selects, for a text the characters up to the terminator.
        /// </summary>
        public static ValueUnion FromBytes(byte[] data, DataKind kind, byte mask)
        {
            if (kind == DataKind.BOOL)
                return new ValueUnion((data[0] & mask) != 0);
            if (kind.MatchWith(DataKind.STRING | DataKind.CHAR))
                return new ValueUnion(ReadText(data, Encoding.UTF8, 1));
            if (kind.MatchWith(DataKind.WSTRING | DataKind.WCHAR))
                return new ValueUnion(ReadText(data, Encoding.Unicode, 2));

            int size = Math.Min(data.Length, 8);
            ulong raw = 0;
            for (int i = size - 1; i >= 0; i--)
                raw = (raw << 8) | data[i];

            if (kind == DataKind.REAL)
                return new ValueUnion((double)BitConverter.ToSingle(BitConverter.GetBytes((uint)raw), 0));
            if (kind == DataKind.LREAL)
                return new ValueUnion(BitConverter.Int64BitsToDouble(unchecked((long)raw)));
            if (kind.MatchWith(DataKind.ALLINTTypes) && size < 8)
            {
                int shift = 64 - size * 8;
                return new ValueUnion(unchecked((long)(raw << shift)) >> shift);
            }
            if (kind.MatchWith(DataKind.ALLINTTypes))
                return new ValueUnion(unchecked((long)raw));
            return new ValueUnion(raw);
        }

        /// <summary>
        /// The <paramref name="size"/> little-endian bytes of <paramref name="value"/> as a variable of <paramref name="kind"/>
        /// holds it: for a BOOL the first byte is <paramref name="mask"/> or 0, a text keeps room for its terminator.
        /// </summary>
        public static byte[] ToBytes(ValueUnion value, DataKind kind, int size, byte mask)
        {
            var data = new byte[size];
            if (kind == DataKind.BOOL)
            {
                data[0] = value.BOOL ? mask : (byte)0;
                return data;
            }
            if (kind.MatchWith(DataKind.STRING | DataKind.CHAR | DataKind.WSTRING | DataKind.WCHAR))
            {
                bool wide = kind.MatchWith(DataKind.WSTRING | DataKind.WCHAR);
                byte[] text = (wide ? Encoding.Unicode : Encoding.UTF8).GetBytes(value.STRING ?? string.Empty);
                Array.Copy(text, data, Math.Min(text.Length, Math.Max(data.Length - (wide ? 2 : 1), 0)));
                return data;
            }

            ulong raw;
            if (kind == DataKind.REAL)
                raw = BitConverter.ToUInt32(BitConverter.GetBytes(value.REAL), 0);
            else if (kind == DataKind.LREAL)
                raw = unchecked((ulong)BitConverter.DoubleToInt64Bits(value.LREAL));
            else if (kind.MatchWith(DataKind.ALLINTTypes))
                raw = unchecked((ulong)value.LINT);
            else
                raw = value.ULINT;

            for (int i = 0; i < data.Length && i < 8; i++)
                data[i] = (byte)(raw >> (8 * i));
            return data;
        }

        /// <summary>The text in <paramref name="data"/> up to its terminator (a character of zeros).</summary>
        public static string ReadText(byte[] data, Encoding encoding, int charSize)
        {
            int count = 0;
            while (count + charSize <= data.Length && !IsTerminator(data, count, charSize))
                count += charSize;
            return encoding.GetString(data, 0, count);
        }

        private static bool IsTerminator(byte[] data, int index, int charSize)
        {
            for (int i = 0; i < charSize; i++)
                if (data[index + i] != 0)
                    return false;
            return true;
        }

        internal static bool TryParseBool(string text, out bool value)
        {
            switch (text?.Trim().ToUpperInvariant())
            {
                case "TRUE": case "1": value = true; return true;
                case "FALSE": case "0": value = false; return true;
                default: value = false; return false;
            }
        }

        /// <summary>The bytes that a text of <paramref name="capacity"/> characters takes in device memory, with its terminator (2 bytes a character for WSTRING).</summary>
        public static uint GetStringSize(int capacity, DataKind kind)
        {
            uint characters = (uint)Math.Max(capacity, 0) + 1;
            return kind.MatchWith(DataKind.WSTRING | DataKind.WCHAR) ? characters * 2 : characters;
        }

        /// <summary>The range of an integer kind.</summary>
        internal static bool TryGetLimits(DataKind kind, out double low, out double high)
        {
            int bitsCount = kind.GetSizeBit();
            low = high = 0;
            if (bitsCount == 0 || bitsCount == 1 || kind.MatchWith(DataKind.ALLREALTypes))
                return false;
            if (kind.MatchWith(DataKind.ALLINTTypes))
            {
                low = -Math.Pow(2, bitsCount - 1);
                high = Math.Pow(2, bitsCount - 1) - 1;
            }
            else
            {
                high = Math.Pow(2, bitsCount) - 1;
            }
            return true;
        }
    }
}
