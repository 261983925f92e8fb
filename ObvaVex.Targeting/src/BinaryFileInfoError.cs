namespace ObvaVex.Targeting
{
    /// <summary>The outcome of checking a binary file.</summary>
    public enum BinaryFileInfoError
    {
        None,
        Ok = None,
        NotSelected,
        FileDoesNotExist,
        Invalid,
        HeaderInvalid,
        CrcMismatch,
        SizeMismatch,
    }
}
