// Stand-in for the vendor library File2CFHelper (not on NuGet), written from its callers: its File2CFNet.FileHelper
// static class, which the app names in a "using static" directive only.
namespace File2CFNet
{
    /// <summary>File helpers of the vendor library; the app calls none of them.</summary>
    public static class FileHelper
    {
    }
}
