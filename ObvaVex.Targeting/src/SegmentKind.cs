namespace ObvaVex.Targeting
{
    /// <summary>
    /// Memory segment a parameter layout is relative to.
    /// </summary>
    public enum SegmentKind
    {
        Global = 0,
        Constant = 1,
        Input = 2,
        Output = 3,
        Memory = 4,
        /// <summary>Retentive RAM.</summary>
        Retain = 5,
    }
}
