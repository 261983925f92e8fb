using System;
using System.Globalization;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Resources;

namespace ObvaVex
{
    /// <summary>Reads values of a <see cref="DataKind"/> from text.</summary>
    public static class DataTypeConverter
    {
        /// <summary>
        /// Parses <paramref name="text"/> as a value of <paramref name="kind"/>: TRUE/FALSE or 1/0 for BOOL, a decimal or
        /// 16#-prefixed hexadecimal integer, a floating point number with a dot. Returns null or empty when it succeeds,
        /// else the reason it failed.
        /// </summary>
        public static string TryParseValue(this string text, DataKind kind, out ValueUnion value)
        {
            value = new ValueUnion();
            if (text == null)
                return TargetingStrings.InvalidValue;

            if (kind.MatchWith(DataKind.STRING | DataKind.WSTRING))
            {
                value = new ValueUnion(text);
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
