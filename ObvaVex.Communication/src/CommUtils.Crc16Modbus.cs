namespace ObvaVex.Communication
{
    public static partial class CommUtils
    {
        /// <summary>The CRC of Modbus RTU frames (CRC-16/MODBUS).</summary>
        public static class Crc16Modbus
        {
            private static readonly ObvaVex.Utils.Crc16 crc = new ObvaVex.Utils.Crc16();

            /// <summary>The CRC of the first <paramref name="length"/> bytes of <paramref name="data"/>.</summary>
            public static ushort Crc16(int length, byte[] data)
            {
                return crc.ComputeChecksum(data.Slice(0, length), 0xFFFF);
            }
        }
    }
}
