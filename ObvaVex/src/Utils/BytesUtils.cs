namespace ObvaVex.Utils
{
    /// <summary>Byte and size helpers.</summary>
    public static class BytesUtils
    {
        /// <summary><paramref name="value"/> with the bits selected by <paramref name="mask"/> taken from <paramref name="bits"/>.</summary>
        public static byte SetBits(byte value, byte bits, byte mask)
        {
            return (byte)((value & ~mask) | (bits & mask));
        }

        /// <summary><paramref name="size"/> rounded up to a multiple of <paramref name="alignment"/>.</summary>
        public static int AlignSize(int size, int alignment)
        {
            return (size + alignment - 1) / alignment * alignment;
        }
    }
}
