using System.Text;

namespace ObvaVex.Utils
{
    /// <summary>CRC-32 (IEEE 802.3, as zlib computes it), updated piece by piece.</summary>
    public class Crc32
    {
        private static readonly uint[] table = BuildTable();
        private uint state = 0xFFFFFFFF;

        /// <summary>The CRC of everything added so far.</summary>
        public uint Value => ~state;

        /// <summary>Adds <paramref name="data"/>.</summary>
        public void Update(byte[] data)
        {
            foreach (byte item in data)
                state = (state >> 8) ^ table[(byte)(state ^ item)];
        }

        /// <summary>Adds the UTF-8 bytes of <paramref name="text"/>; null adds nothing.</summary>
        public void Update(string text)
        {
            if (text != null)
                Update(Encoding.UTF8.GetBytes(text));
        }

        private static uint[] BuildTable()
        {
            var result = new uint[256];
            for (uint i = 0; i < result.Length; i++)
            {
                uint value = i;
                for (int bit = 0; bit < 8; bit++)
                    value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                result[i] = value;
            }
            return result;
        }
    }
}
