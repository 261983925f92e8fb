using System;
using System.Threading.Tasks;

namespace ObvaVex.Mobile.NFC.Contracts
{
    /// <summary>
    /// Calls of <see cref="INFCSource"/> without a progress callback.
    /// </summary>
    public static class NFCSourceExtensions
    {
        /// <summary>Reads <paramref name="count"/> bytes from <paramref name="offset"/>.</summary>
        public static Task<(bool success, byte[] data, string message)> Read(this INFCSource source, int offset, int count)
        {
            return source.Read(offset, count, null);
        }

        /// <summary>Writes <paramref name="data"/> at <paramref name="offset"/>.</summary>
        public static Task<(bool success, string message)> Write(this INFCSource source, int offset, byte[] data)
        {
            return source.Write(offset, data, null);
        }
    }
}
