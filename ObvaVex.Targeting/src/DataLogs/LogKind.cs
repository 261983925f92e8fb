namespace ObvaVex.Targeting.DataLogs
{
    /// <summary>
    /// The kind of a device data log, as the byte at offset 8 of its header stores it.
    /// </summary>
    public enum LogKind : byte
    {
        /// <summary>Variables sampled at a fixed period: a time stamp map, then the samples.</summary>
        Periodic = 1,

        /// <summary>Variables sampled when an event occurs: a time stamp map, then the samples, in a ring.</summary>
        Event = 2,

        /// <summary>Alarm history: fixed 16-byte records that carry their own time stamp.</summary>
        Alarm = 3,
    }
}
