using System;

namespace ObvaVex
{
    /// <summary>Extensions of <see cref="Guid"/>.</summary>
    public static class GuidExtensions
    {
        /// <summary>Whether the id is set, that is not <see cref="Guid.Empty"/>.</summary>
        public static bool IsValid(this Guid guid) => guid != Guid.Empty;

        /// <summary>The CRC32 of the id's bytes.</summary>
        public static uint CalculateCrc(this Guid guid)
        {
            var crc = new ObvaVex.Utils.Crc32();
            crc.Update(guid.ToByteArray());
            return crc.Value;
        }
    }
}
