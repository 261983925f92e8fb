// Stand-in for the vendor library Zalmerio.CCFile (not on NuGet), written from its callers.
namespace Zalmerio.CCFile
{
    /// <summary>
    /// How the blocks' data are checked on load.
    /// </summary>
    public enum VerifyMode
    {
        /// <summary>No check.</summary>
        None,

        /// <summary>The CRC32 stored with each block is checked.</summary>
        Crc,
    }

    /// <summary>
    /// How a save treats blocks that share code and sub-code.
    /// </summary>
    public enum OutputType
    {
        /// <summary>Every block is written.</summary>
        Normal,

        /// <summary>A block whose code and sub-code already exist fails the save.</summary>
        DuplicateException,
    }
}
