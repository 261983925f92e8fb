namespace ObvaVex.Services
{
    /// <summary>How the data after a <see cref="Utils.CompressionHeader"/> is compressed.</summary>
    public enum CompressionType : byte
    {
        None = 0,
        /// <summary>One LZ4 block.</summary>
        LZ4 = 1,
    }
}
