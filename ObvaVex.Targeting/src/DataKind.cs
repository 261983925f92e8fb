using System;

namespace ObvaVex.Targeting
{
    /// <summary>The IEC 61131-3 elementary data types; a flag each, so that a set of kinds can be matched at once.</summary>
    [Flags]
    public enum DataKind : ulong
    {
        /// <summary>No kind (also OTHER).</summary>
        None = 0,
        /// <summary>Also Bool, Boolean, BOOLEAN.</summary>
        BOOL = 1UL << 0,
        BYTE = 1UL << 1,
        WORD = 1UL << 2,
        DWORD = 1UL << 3,
        LWORD = 1UL << 4,
        SINT = 1UL << 5,
        INT = 1UL << 6,
        DINT = 1UL << 7,
        LINT = 1UL << 8,
        USINT = 1UL << 9,
        UINT = 1UL << 10,
        UDINT = 1UL << 11,
        ULINT = 1UL << 12,
        REAL = 1UL << 13,
        LREAL = 1UL << 14,
        TIME = 1UL << 15,
        LTIME = 1UL << 16,
        DATE = 1UL << 17,
        LDATE = 1UL << 18,
        DT = 1UL << 19,
        LDT = 1UL << 20,
        TOD = 1UL << 21,
        LTOD = 1UL << 22,
        CHAR = 1UL << 23,
        WCHAR = 1UL << 24,
        STRING = 1UL << 25,
        WSTRING = 1UL << 26,
        /// <summary>Marks a value kept secret, as a profile password read from the device's tag; combined with its kind.</summary>
        Protected = 1UL << 40,

        /// <summary>The signed integers.</summary>
        ALLINTTypes = SINT | INT | DINT | LINT,
        /// <summary>The unsigned integers and the bit strings.</summary>
        ALLUINTTypesBitString = BYTE | WORD | DWORD | LWORD | USINT | UINT | UDINT | ULINT,
        /// <summary>The floating point kinds.</summary>
        ALLREALTypes = REAL | LREAL,
        /// <summary>Every kind that holds a number.</summary>
        ALMOSTALL = ALLINTTypes | ALLUINTTypesBitString | ALLREALTypes | TIME | LTIME | DATE | LDATE | DT | LDT | TOD | LTOD,
    }

    /// <summary>Extensions of <see cref="DataKind"/>.</summary>
    public static class DataKindExtensions
    {
        /// <summary>Whether <paramref name="kind"/> is one of the kinds in <paramref name="mask"/>.</summary>
        public static bool MatchWith(this DataKind kind, DataKind mask)
        {
            return (kind & mask) != 0;
        }

        /// <summary>The size of a value of <paramref name="kind"/> in bits; 0 for the strings, whose size is their capacity.</summary>
        public static int GetSizeBit(this DataKind kind)
        {
            switch (kind)
            {
                case DataKind.BOOL: return 1;
                case DataKind.BYTE: case DataKind.SINT: case DataKind.USINT: case DataKind.CHAR: return 8;
                case DataKind.WORD: case DataKind.INT: case DataKind.UINT: case DataKind.WCHAR: return 16;
                case DataKind.DWORD: case DataKind.DINT: case DataKind.UDINT: case DataKind.REAL:
                case DataKind.TIME: case DataKind.DATE: case DataKind.DT: case DataKind.TOD: return 32;
                case DataKind.LWORD: case DataKind.LINT: case DataKind.ULINT: case DataKind.LREAL:
                case DataKind.LTIME: case DataKind.LDATE: case DataKind.LDT: case DataKind.LTOD: return 64;
                default: return 0;
            }
        }
    }
}
