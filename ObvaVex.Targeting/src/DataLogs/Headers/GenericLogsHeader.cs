namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// The header at the start of the device's log area, little-endian:
    /// Version u8 @0, HeaderLength u16 @1, LogsCount u16 @3, LogsCRC u32 @5, spare bytes @9 up to HeaderLength - 2,
    /// CRC u16 (CRC-16 of the bytes before it) @HeaderLength - 2. The log headers follow at HeaderLength.
    /// </summary>
    public class GenericLogsHeader
    {
        public byte Version { get; set; }

        public ushort HeaderLength { get; set; }

        public ushort LogsCount { get; set; }

        public uint LogsCRC { get; set; }

        public byte[] SpareBytes { get; set; }

        public ushort CRC { get; set; }
    }
}
