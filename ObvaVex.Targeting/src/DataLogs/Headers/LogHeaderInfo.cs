namespace ObvaVex.Targeting.DataLogs.Headers
{
    /// <summary>
    /// The first 12 bytes of every log header, little-endian: DeviceUUID u64 @0, LogKind u8 @8, Version u8 @9,
    /// Length u16 @10 (the whole header's length, these 12 bytes and the trailing CRC included).
    /// </summary>
    public class LogHeaderInfo
    {
        /// <summary>The size of this part of the header.</summary>
        public const int Size = 12;

        public ulong DeviceUUID { get; set; }

        public LogKind LogKind { get; set; }

        public byte Version { get; set; }

        public uint Length { get; set; }
    }
}
