namespace ObvaVex.Targeting
{
    /// <summary>The kind of a binary that a device runs.</summary>
    public enum BinaryType
    {
        Unknown,
        /// <summary>The bootloader.</summary>
        Boot,
        /// <summary>The firmware (operating system).</summary>
        OS,
        /// <summary>The application.</summary>
        App,
    }
}
