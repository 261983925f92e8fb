namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>A breakpoint a task command refers to (disabled when empty), or one breakpoint's hit counter.</summary>
    public class CommandBreakPoint
    {
        private readonly uint hitCounter;

        public CommandBreakPoint()
        {
        }

        public CommandBreakPoint(ushort pouId, uint offset, uint hitCounter)
        {
            Enabled = true;
            PouId = pouId;
            Offset = offset;
            this.hitCounter = hitCounter;
        }

        /// <summary>Whether the command carries this breakpoint.</summary>
        public bool Enabled { get; }

        public ushort PouId { get; }

        /// <summary>The code offset in the POU.</summary>
        public uint Offset { get; }
    }
}
