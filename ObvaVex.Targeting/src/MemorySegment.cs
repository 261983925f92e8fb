namespace ObvaVex.Targeting
{
    /// <summary>The memory segments of a target.</summary>
    public enum MemorySegment
    {
        Input,
        Output,
        Memory,
        Retain,
        Persistent,
        GlobalRetain,
        GlobalPersist,
        Temp,
        Local,
        LocalInput,
        LocalInputBit,
        LocalOutput,
        LocalOutputBit,
        Return,
        Config,
        Rom,
        Ram,
        Log,
        Nfc,
    }

    /// <summary>Extensions of <see cref="MemorySegment"/>.</summary>
    public static class MemorySegmentExtensions
    {
        /// <summary>The segment's name as target definitions write it.</summary>
        public static string ToText(this MemorySegment segment)
        {
            return segment.ToString();
        }
    }
}
