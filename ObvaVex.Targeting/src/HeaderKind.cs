namespace ObvaVex.Targeting
{
    /// <summary>The length header in front of a string: a byte for STRING, a word for WSTRING.</summary>
    public enum HeaderKind
    {
        Short,
        Long,
    }
}
