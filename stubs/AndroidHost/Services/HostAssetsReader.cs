// Stand-in for the assets reader on Android (AssetsReader, which opens a file of the APK's assets): the host's
// assets are the files in the Assets folder beside the host program.
using System;
using System.IO;
using ObvaVex.Commissioning.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Opens a bundled asset.
    /// </summary>
    public class HostAssetsReader : IAssetsOrBundleResourcesReader
    {
        /// <summary>The folder of the bundled assets.</summary>
        public static string AssetsDirectory => Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>Opens the asset at <paramref name="path"/> (relative to the assets folder); throws when it is missing.</summary>
        public Stream GetBytes(string path)
        {
            string full = Path.GetFullPath(Path.Combine(AssetsDirectory, path ?? string.Empty));
            if (!full.StartsWith(Path.GetFullPath(AssetsDirectory) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new FileNotFoundException("not an asset", path);
            return File.OpenRead(full);
        }
    }
}
