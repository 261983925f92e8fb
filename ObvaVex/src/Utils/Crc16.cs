using System;

namespace ObvaVex.Utils
{
    /// <summary>CRC-16 with the reflected polynomial 0xA001 (CRC-16/ARC when started from 0, CRC-16/MODBUS from 0xFFFF).</summary>
    public class Crc16
    {
        private const ushort Polynomial = 0xA001;
        private static readonly ushort[] table = BuildTable();

        /// <summary>The CRC of <paramref name="bytes"/>, starting from <paramref name="initialValue"/>.</summary>
        public ushort ComputeChecksum(byte[] bytes, ushort initialValue)
        {
            ushort crc = initialValue;
            foreach (byte item in bytes)
                crc = (ushort)((crc >> 8) ^ table[(byte)(crc ^ item)]);
            return crc;
        }

        /// <summary>The CRC of <paramref name="bytes"/> as two little-endian bytes.</summary>
        public byte[] ComputeChecksumBytes(byte[] bytes, ushort initialValue)
        {
            return BitConverter.GetBytes(ComputeChecksum(bytes, initialValue));
        }

        private static ushort[] BuildTable()
        {
            var result = new ushort[256];
            for (ushort i = 0; i < result.Length; i++)
            {
                ushort value = i;
                for (int bit = 0; bit < 8; bit++)
                    value = (value & 1) != 0 ? (ushort)((value >> 1) ^ Polynomial) : (ushort)(value >> 1);
                result[i] = value;
            }
            return result;
        }
    }

    /// <summary>CRC-16/CCITT (polynomial 0x1021, initial value 0xFFFF, not reflected).</summary>
    public static class Crc16_CCITT
    {
        /// <summary>The CRC of the first <paramref name="length"/> bytes of <paramref name="data"/>.</summary>
        public static ushort Crc16(int length, byte[] data)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
