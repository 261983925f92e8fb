using System.IO;
using K4os.Compression.LZ4;

namespace ObvaVex.Compression
{
    /// <summary>LZ4 compression of streams.</summary>
    public static class LZ4Utils
    {
        /// <summary>
        /// Reads <paramref name="input"/> to its end and writes it to <paramref name="output"/> as one raw LZ4 block
        /// (no frame, no size prefix): the receiver knows the compressed size and decodes into its own buffer.
        /// </summary>
        public static void Compress(Stream input, Stream output, CompressionLevel level)
        {
            byte[] source;
            using (var copy = new MemoryStream())
            {
                input.CopyTo(copy);
                source = copy.ToArray();
            }

            var target = new byte[LZ4Codec.MaximumOutputSize(source.Length)];
            int length = LZ4Codec.Encode(source, 0, source.Length, target, 0, target.Length, ToLZ4Level(level));
            output.Write(target, 0, length);
            output.Flush();
        }

        private static LZ4Level ToLZ4Level(CompressionLevel level)
        {
            switch (level)
            {
                case CompressionLevel.Fast:
                default:
                    return LZ4Level.L00_FAST;
            }
        }
    }
}
