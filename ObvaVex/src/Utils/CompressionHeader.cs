using System;
using System.Linq;
using K4os.Compression.LZ4;
using ObvaVex.Services;

namespace ObvaVex.Utils
{
    /// <summary>
    /// The 40-byte header in front of a file that a device keeps, little-endian: "CMPH", the project's GUID (16 bytes),
    /// the compression type (u8), the file type (u8), two spare bytes, the uncompressed size (u32), the compressed
    /// size (u32), the CRC-32 of the compressed data (u32), four spare bytes; the compressed data follows.
    /// </summary>
    public class CompressionHeader
    {
        /// <summary>The kinds of file a header announces.</summary>
        public enum FileTypes : byte
        {
            Unknown = 0,
            /// <summary>A commissioning file (XML).</summary>
            Xml = 1,
            /// <summary>A tar archive.</summary>
            Tar = 2,
        }

        /// <summary>The size of the header.</summary>
        public const int MinSize = 40;

        private static readonly byte[] Magic = { (byte)'C', (byte)'M', (byte)'P', (byte)'H' };

        public Guid Guid { get; private set; }
        public CompressionType CompressionType { get; private set; }
        public byte FileType { get; private set; }
        public uint UncompressedSize { get; private set; }
        public uint CompressedSize { get; private set; }
        public uint Crc { get; private set; }

        /// <summary>Reads the header at the start of <paramref name="data"/>; null when there is none.</summary>
        public static CompressionHeader Parse(byte[] data)
        {
            if (data == null || data.Length < MinSize || !data.Take(Magic.Length).SequenceEqual(Magic))
                return null;

            return new CompressionHeader
            {
                Guid = new Guid(data.Slice(4, 16)),
                CompressionType = (CompressionType)data[20],
                FileType = data[21],
                UncompressedSize = BitConverter.ToUInt32(data, 24),
                CompressedSize = BitConverter.ToUInt32(data, 28),
                Crc = BitConverter.ToUInt32(data, 32),
            };
        }

        /// <summary>The file that <paramref name="data"/> (a header and its data) holds; null when the header, the size or the CRC is wrong.</summary>
        public static byte[] Decompress(byte[] data)
        {
            CompressionHeader header = Parse(data);
            if (header == null || data.Length - MinSize < header.CompressedSize)
                return null;

            byte[] compressed = data.Slice(MinSize, (int)header.CompressedSize);
            var crc = new Crc32();
            crc.Update(compressed);
            if (crc.Value != header.Crc)
                return null;

            switch (header.CompressionType)
            {
                case CompressionType.None:
                    return compressed;
                case CompressionType.LZ4:
                    var result = new byte[header.UncompressedSize];
                    return LZ4Codec.Decode(compressed, 0, compressed.Length, result, 0, result.Length) == result.Length ? result : null;
                default:
                    return null;
            }
        }
    }
}
