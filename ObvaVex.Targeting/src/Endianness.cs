namespace ObvaVex.Targeting
{
    /// <summary>
    /// Byte order of a multi-register value: values up to 1 are big-endian, odd values swap the words.
    /// </summary>
    public enum Endianness
    {
        /// <summary>Big-endian (ABCD).</summary>
        BigEndian = 0,
        /// <summary>Big-endian words, low word first (CDAB).</summary>
        SwapBytesByWord = 1,
        /// <summary>Little-endian (DCBA).</summary>
        LittleEndian = 2,
        /// <summary>Little-endian words, low word first (BADC).</summary>
        LittleEndianSwapBytesByWord = 3,
    }
}
