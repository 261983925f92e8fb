namespace ObvaVex.Utils
{
    /// <summary>Converts numbers to and from big-endian (network order) bytes.</summary>
    public static class BigEndianBytesConverter
    {
        /// <summary>The number held by the two big-endian bytes of <paramref name="data"/> at <paramref name="offset"/>.</summary>
        public static ushort ToUInt16(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        /// <summary>The two big-endian bytes of <paramref name="value"/>.</summary>
        public static byte[] GetBytes(ushort value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }
    }
}
