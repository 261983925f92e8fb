namespace ObvaVex.Communication
{
    /// <summary>The bytes that a command's own header takes from a message, which callers subtract from ICommMaster.GetMaxSendSize and GetMaxReceiveSize.</summary>
    public static class CommFunction
    {
        /// <summary>The overhead of the periodic multi-area read (commands 0x5A to 0x5D), the same as the other memory commands.</summary>
        public const int READ_PERIODIC_MULTIVAR = 6;
    }
}
