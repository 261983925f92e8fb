using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace ObvaVex.Utils
{
    /// <summary>
    /// Reads tar archives (POSIX ustar, with GNU long names and pax path records). Only regular files are handed
    /// out; directories, links and other entries are skipped. Entry names are handed out as the archive stores them
    /// (a leading "./" removed): a caller that writes them to disk must check that each stays inside its folder.
    /// </summary>
    public class TarArchive
    {
        private const int BlockSize = 512;

        /// <summary>Reads the archive at <paramref name="filePath"/>.</summary>
        public TarArchive(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
                Files = ReadFiles(stream);
        }

        /// <summary>Reads the archive held in <paramref name="data"/>.</summary>
        public TarArchive(byte[] data)
        {
            using (var stream = new MemoryStream(data, false))
                Files = ReadFiles(stream);
        }

        /// <summary>The regular files of the archive, in their order.</summary>
        public IList<TarFile> Files { get; }

        /// <summary>
        /// Reads the archive from <paramref name="input"/> and hands each regular file to <paramref name="export"/>
        /// as its name and a stream over its bytes.
        /// </summary>
        /// <param name="input">The archive.</param>
        /// <param name="export">Called once per regular file.</param>
        /// <param name="closeInput">Whether <paramref name="input"/> is closed afterwards, also on failure.</param>
        /// <param name="token">Stops the reading between two entries.</param>
        /// <exception cref="InvalidDataException">The archive is truncated or a header is damaged.</exception>
        public static void Export(Stream input, Action<string, Stream> export, bool closeInput, CancellationToken token)
        {
            try
            {
                Read(input, (name, content) =>
                {
                    using (var stream = new MemoryStream(content, false))
                        export(name, stream);
                }, token);
            }
            finally
            {
                if (closeInput)
                    input.Dispose();
            }
        }

        private static IList<TarFile> ReadFiles(Stream stream)
        {
            var files = new List<TarFile>();
            Read(stream, (name, content) => files.Add(new TarFile(name, content)), CancellationToken.None);
            return files;
        }

        private static void Read(Stream input, Action<string, byte[]> onFile, CancellationToken token)
        {
            var header = new byte[BlockSize];
            string longName = null;
            string paxPath = null;

            while (true)
            {
                token.ThrowIfCancellationRequested();

                int read = ReadFully(input, header, BlockSize);
                if (read == 0)
                    return;
                if (read < BlockSize)
                    throw new InvalidDataException("truncated tar header");
                if (IsZeroBlock(header))
                    return;
                if (!HasValidChecksum(header))
                    throw new InvalidDataException("invalid tar header checksum");

                long size = ParseNumber(header, 124, 12);
                if (size < 0 || size > int.MaxValue)
                    throw new InvalidDataException("invalid tar entry size");
                byte[] content = new byte[size];
                if (ReadFully(input, content, (int)size) < size)
                    throw new InvalidDataException("truncated tar entry");
                int padding = (int)((BlockSize - size % BlockSize) % BlockSize);
                if (padding > 0 && ReadFully(input, new byte[padding], padding) < padding)
                    throw new InvalidDataException("truncated tar entry");

                char type = (char)header[156];
                switch (type)
                {
                    case 'L':
                        longName = ReadString(content, 0, content.Length);
                        continue;
                    case 'x':
                        paxPath = ParsePaxPath(content) ?? paxPath;
                        continue;
                    case 'g':
                        continue;
                }

                string name = paxPath ?? longName ?? HeaderName(header);
                longName = null;
                paxPath = null;

                if (type == '0' || type == '\0' || type == '7')
                    onFile(NormalizeName(name), content);
            }
        }

        private static string HeaderName(byte[] header)
        {
            string name = ReadString(header, 0, 100);
            bool ustar = Encoding.ASCII.GetString(header, 257, 5) == "ustar";
            string prefix = ustar ? ReadString(header, 345, 155) : string.Empty;
            return prefix.Length > 0 ? prefix + "/" + name : name;
        }

        private static string NormalizeName(string name)
        {
            name = name.Replace('\\', '/');
            while (name.StartsWith("./", StringComparison.Ordinal))
                name = name.Substring(2);
            return name;
        }

        private static string ParsePaxPath(byte[] content)
        {
            // Records: "<length> <key>=<value>\n", the length counting the whole record in bytes.
            string path = null;
            int position = 0;
            while (position < content.Length)
            {
                int space = Array.IndexOf(content, (byte)' ', position);
                if (space < 0 || !int.TryParse(Encoding.ASCII.GetString(content, position, space - position), out int length) || length <= 0 || position + length > content.Length)
                    break;
                string record = Encoding.UTF8.GetString(content, space + 1, position + length - space - 2);
                int equals = record.IndexOf('=');
                if (equals > 0 && record.Substring(0, equals) == "path")
                    path = record.Substring(equals + 1);
                position += length;
            }
            return path;
        }

        private static bool IsZeroBlock(byte[] block)
        {
            foreach (byte item in block)
            {
                if (item != 0)
                    return false;
            }
            return true;
        }

        private static bool HasValidChecksum(byte[] header)
        {
            long stored = ParseNumber(header, 148, 8);
            long sum = 0;
            for (int i = 0; i < BlockSize; i++)
                sum += i >= 148 && i < 156 ? (byte)' ' : header[i];
            return stored == sum;
        }

        private static long ParseNumber(byte[] header, int offset, int length)
        {
            if ((header[offset] & 0x80) != 0)
            {
                // GNU base-256 encoding of large sizes.
                long value = header[offset] & 0x7F;
                for (int i = 1; i < length; i++)
                    value = (value << 8) | header[offset + i];
                return value;
            }

            string text = ReadString(header, offset, length).Trim();
            if (text.Length == 0)
                return 0;
            try
            {
                return Convert.ToInt64(text, 8);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new InvalidDataException("invalid number in tar header");
            }
        }

        private static string ReadString(byte[] buffer, int offset, int length)
        {
            int end = offset;
            while (end < offset + length && buffer[end] != 0)
                end++;
            return Encoding.UTF8.GetString(buffer, offset, end - offset);
        }

        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, total, count - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }
    }
}
