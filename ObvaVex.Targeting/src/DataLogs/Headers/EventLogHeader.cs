namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// The header of an event log: the fields of <see cref="BaseLogHeader"/>, then LastSampleIndex u32 @24, the ring
    /// slot of the newest sample (0xFFFFFFFF while the log is empty). The log's data is a map of SamplesCount u32 time
    /// stamps, then SamplesCount samples.
    /// </summary>
    public class EventLogHeader : BaseLogHeader
    {
        /// <summary>The size of an event log header's fields, the CRC included.</summary>
        public new const int MinLength = BaseLogHeader.MinLength + 4;

        public uint LastSampleIndex { get; set; } = uint.MaxValue;
    }
}
