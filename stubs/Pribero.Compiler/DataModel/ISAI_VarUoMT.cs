// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// The unit of measure of a variable in an ISAI project file, kept as its number (logs store it as such).
    /// Only <see cref="None"/> is named by the callers; any other unit is carried by its number.
    /// </summary>
    public enum ISAI_VarUoMT : ulong
    {
        /// <summary>No unit.</summary>
        None = 0,
    }
}
