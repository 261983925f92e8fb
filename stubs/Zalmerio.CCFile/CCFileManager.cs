// Stand-in for the vendor library Zalmerio.CCFile (not on NuGet), written from its callers.
// File layout (little-endian): magic "CCF1", int32 block count, then per block:
// int32 code, int16 sub-code, int32 length, uint32 CRC32 (IEEE) of the data, the data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalmerio.CCFile
{
    /// <summary>
    /// A CC container: numbered data blocks kept in memory, loaded from and saved to a file or bytes.
    /// </summary>
    public class CCFileManager
    {
        private static readonly byte[] Magic = { (byte)'C', (byte)'C', (byte)'F', (byte)'1' };

        private static readonly uint[] CrcTable = BuildCrcTable();

        private readonly List<CCBlock> blocks = new List<CCBlock>();

        /// <summary>Gets or sets the file that <see cref="SaveFile"/> writes; <see cref="ReadFile"/> sets it.</summary>
        public string FileName { get; set; }

        /// <summary>Gets or sets how the blocks' data are checked on load.</summary>
        public VerifyMode Verify { get; set; }

        /// <summary>Gets a copy of the blocks, in order.</summary>
        public CCBlock[] Blocks => blocks.ToArray();

        /// <summary>Gets the number of blocks.</summary>
        public int BlocksCount => blocks.Count;

        /// <summary>Adds a block at the end.</summary>
        public void AddBlock(CCBlock block)
        {
            blocks.Add(block ?? throw new ArgumentNullException(nameof(block)));
        }

        /// <summary>Removes the given block; returns whether it was there.</summary>
        public bool RemoveBlock(CCBlock block)
        {
            return blocks.Remove(block);
        }

        /// <summary>Gets the first block with the code, whatever its sub-code, or null.</summary>
        public CCBlock GetBlock(int code)
        {
            return blocks.FirstOrDefault(block => block.Code == code);
        }

        /// <summary>Gets the first block with the code and sub-code, or null.</summary>
        public CCBlock GetBlock(int code, short subCode)
        {
            return blocks.FirstOrDefault(block => block.Code == code && block.SubCode == subCode);
        }

        /// <summary>Gets every block with the code (an empty array if none).</summary>
        public CCBlock[] GetBlocks(int code)
        {
            return blocks.Where(block => block.Code == code).ToArray();
        }

        /// <summary>Loads the blocks of a file and remembers its name.</summary>
        /// <exception cref="InvalidDataException">The file is not a CC container, or a CRC does not match.</exception>
        public void ReadFile(string fileName)
        {
            ReadBytes(File.ReadAllBytes(fileName));
            FileName = fileName;
        }

        /// <summary>Loads the blocks from bytes, replacing the current ones.</summary>
        /// <exception cref="InvalidDataException">The bytes are not a CC container, or a CRC does not match.</exception>
        public void ReadBytes(byte[] data)
        {
            List<CCBlock> loaded = new List<CCBlock>();
            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(data, false)))
                {
                    if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic))
                    {
                        throw new InvalidDataException("Not a CC container.");
                    }

                    int count = reader.ReadInt32();
                    if (count < 0)
                    {
                        throw new InvalidDataException("Bad block count.");
                    }

                    for (int i = 0; i < count; i++)
                    {
                        int code = reader.ReadInt32();
                        short subCode = reader.ReadInt16();
                        int length = reader.ReadInt32();
                        uint crc = reader.ReadUInt32();
                        if (length < 0 || length > data.Length - reader.BaseStream.Position)
                        {
                            throw new InvalidDataException($"Bad length of block {code}/{subCode}.");
                        }

                        byte[] blockData = reader.ReadBytes(length);
                        if (Verify == VerifyMode.Crc && Crc32(blockData) != crc)
                        {
                            throw new InvalidDataException($"CRC mismatch in block {code}/{subCode}.");
                        }

                        loaded.Add(new CCBlock(code, subCode, blockData));
                    }
                }
            }
            catch (EndOfStreamException ex)
            {
                throw new InvalidDataException("The CC container is truncated.", ex);
            }

            blocks.Clear();
            blocks.AddRange(loaded);
        }

        /// <summary>Writes the blocks to <see cref="FileName"/>.</summary>
        /// <returns>Null on success, otherwise the error message.</returns>
        public string SaveFile(OutputType output = OutputType.Normal)
        {
            string error = Save(out byte[] bytes, output);
            if (error != null)
            {
                return error;
            }

            try
            {
                File.WriteAllBytes(FileName, bytes);
                return null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return ex.Message;
            }
        }

        /// <summary>Writes the blocks to bytes.</summary>
        /// <param name="output">The container bytes, or null on failure.</param>
        /// <returns>Null on success, otherwise the error message.</returns>
        public string Save(out byte[] output, OutputType outputType = OutputType.Normal)
        {
            output = null;
            HashSet<(int, short)> written = new HashSet<(int, short)>();
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Magic);
                writer.Write(blocks.Count);
                foreach (CCBlock block in blocks)
                {
                    if (!written.Add((block.Code, block.SubCode)) && outputType == OutputType.DuplicateException)
                    {
                        return $"Duplicate block {block.Code}/{block.SubCode}.";
                    }

                    writer.Write(block.Code);
                    writer.Write(block.SubCode);
                    writer.Write(block.Data.Length);
                    writer.Write(Crc32(block.Data));
                    writer.Write(block.Data);
                }

                output = stream.ToArray();
                return null;
            }
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            return ~crc;
        }

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }

                table[i] = c;
            }

            return table;
        }
    }
}
