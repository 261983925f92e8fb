using System;
using System.IO;
using System.Threading;
using SharpCompress.Compressors.LZMA;

namespace ObvaVex.Compression
{
    /// <summary>LZMA ("LZMA alone", the .lzma format) decompression, over SharpCompress.</summary>
    public static class LZMAUtils
    {
        private const int PropertiesSize = 5;
        private const int BufferSize = 81920;

        /// <summary>
        /// Decompresses a .lzma stream (5 property bytes, the 64-bit little-endian uncompressed size or -1 when unknown,
        /// then the data) into <paramref name="output"/>. The input is read to its end and closed; the output stays open.
        /// </summary>
        /// <param name="input">The compressed stream.</param>
        /// <param name="output">Where the decompressed bytes are written.</param>
        /// <param name="token">Stops the decompression between two buffers.</param>
        /// <exception cref="InvalidDataException">The header is truncated.</exception>
        /// <exception cref="OperationCanceledException">The token was cancelled.</exception>
        public static void Decompress(Stream input, Stream output, CancellationToken token)
        {
            using (input)
            {
                var properties = new byte[PropertiesSize];
                var sizeBytes = new byte[8];
                if (ReadFully(input, properties) < properties.Length || ReadFully(input, sizeBytes) < sizeBytes.Length)
                    throw new InvalidDataException("truncated lzma header");
                long outputSize = BitConverter.ToInt64(sizeBytes, 0);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(sizeBytes);
                    outputSize = BitConverter.ToInt64(sizeBytes, 0);
                }

                using (var decoder = new LzmaStream(properties, input, -1, outputSize))
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        token.ThrowIfCancellationRequested();
                        output.Write(buffer, 0, read);
                    }
                }
                output.Flush();
            }
        }

        private static int ReadFully(Stream stream, byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int read = stream.Read(buffer, total, buffer.Length - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }
    }
}
