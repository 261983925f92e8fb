using System.IO;
using System.Linq;

namespace ObvaVex.Utils
{
    /// <summary>Path helpers.</summary>
    public static class PathUtils
    {
        /// <summary>Combines the non-empty parts into one path.</summary>
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths.Where(item => !string.IsNullOrEmpty(item)).ToArray());
        }
    }
}
