namespace ObvaVex.Compression
{
    /// <summary>How hard <see cref="LZ4Utils"/> compresses.</summary>
    public enum CompressionLevel
    {
        /// <summary>The fastest LZ4 level.</summary>
        Fast,
    }
}
