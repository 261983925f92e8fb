namespace ObvaVex.InternalErrors
{
    /// <summary>
    /// A place in the device program: a program organisation unit (POU) and an offset in its code.
    /// </summary>
    public class SystemErrorsPouData
    {
        /// <summary>The POU id.</summary>
        public ushort PouId { get; set; }

        /// <summary>The offset in the POU code.</summary>
        public uint PouOffset { get; set; }
    }
}
