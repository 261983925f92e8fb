namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// The header of one data log, little-endian, offsets from the header's start:
    /// <see cref="LogHeaderInfo"/> @0 (12 bytes), LogID u16 @12, SampleLength u16 @14 (bytes per sample),
    /// SamplesCount u32 @16 (capacity in samples), CurrentSamplesCount u32 @20 (samples written so far), the fields of
    /// the kind from @24, and CRC u16 at Info.Length - 2: the CRC-16 of all the header's bytes before it.
    /// </summary>
    public abstract class BaseLogHeader
    {
        /// <summary>The size of the fields every kind has, the CRC included.</summary>
        public const int MinLength = 26;

        public LogHeaderInfo Info { get; set; }

        public ushort LogID { get; set; }

        public uint SampleLength { get; set; }

        public uint SamplesCount { get; set; }

        public uint CurrentSamplesCount { get; set; }

        public ushort CRC { get; set; }
    }
}
