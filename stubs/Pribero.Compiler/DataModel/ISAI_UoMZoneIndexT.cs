// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// The index of a unit-of-measure zone (a set of conversions) of an ISAI project file. The callers only cast
    /// numbers to it, so it names no member.
    /// </summary>
    public enum ISAI_UoMZoneIndexT
    {
    }
}
