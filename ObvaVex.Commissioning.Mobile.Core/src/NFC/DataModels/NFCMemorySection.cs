namespace ObvaVex.Commissioning.Mobile.NFC.DataModels
{
    /// <summary>
    /// A value in the data area of the NFC tag (after the header): where it is, in bits from the start of the data
    /// area, how many bits it takes, and its bytes. A value of whole bytes keeps them in <see cref="Memory"/>; a single
    /// bit keeps one byte whose bit <c>BitOffset % 8</c> is the value.
    /// </summary>
    public class NFCMemorySection
    {
        /// <summary>
        /// Creates a section.
        /// </summary>
        /// <param name="name">Name of the value.</param>
        /// <param name="offset">Byte offset in the data area.</param>
        /// <param name="bit">Bit of a single-bit value, counted from <paramref name="offset"/>.</param>
        /// <param name="bitSize">Number of bits of the value.</param>
        public NFCMemorySection(string name, uint offset, uint bit, uint bitSize)
        {
            Name = name;
            BitOffset = offset * 8 + bit;
            BitSize = bitSize;
            Memory = new byte[bitSize % 8 == 0 ? bitSize / 8 : 1];
        }

        /// <summary>Name of the value.</summary>
        public string Name { get; }

        /// <summary>Position in bits from the start of the data area.</summary>
        public uint BitOffset { get; }

        /// <summary>Number of bits.</summary>
        public uint BitSize { get; }

        /// <summary>The bytes of the value as in the tag.</summary>
        public byte[] Memory { get; set; }

        /// <summary>The name and the position.</summary>
        public override string ToString() => $"{Name} @{BitOffset / 8}.{BitOffset % 8} ({BitSize} bits)";
    }
}
