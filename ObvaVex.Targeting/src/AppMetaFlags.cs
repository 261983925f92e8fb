using System;

namespace ObvaVex.Targeting
{
    /// <summary>The flags byte of <see cref="BinaryAppMeta"/>.</summary>
    [Flags]
    public enum AppMetaFlags : byte
    {
        None = 0,
    }
}
