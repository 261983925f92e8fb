using System;

namespace ObvaVex
{
    /// <summary>Extensions of <see cref="Guid"/>.</summary>
    public static class GuidExtensions
    {
        /// <summary>Whether the id is set, that is not <see cref="Guid.Empty"/>.</summary>
        public static bool IsValid(this Guid guid) => guid != Guid.Empty;
    }
}
