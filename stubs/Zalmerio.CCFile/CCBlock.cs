// Stand-in for the vendor library Zalmerio.CCFile (not on NuGet), written from its callers.
using System;

namespace Zalmerio.CCFile
{
    /// <summary>
    /// A numbered data block of a CC container: a code, a sub-code and the data.
    /// </summary>
    public class CCBlock
    {
        /// <summary>Creates a block.</summary>
        public CCBlock(int code, short subCode, byte[] data)
        {
            Code = code;
            SubCode = subCode;
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>Gets the block code.</summary>
        public int Code { get; }

        /// <summary>Gets the block sub-code.</summary>
        public short SubCode { get; }

        /// <summary>Gets the block data.</summary>
        public byte[] Data { get; }
    }
}
