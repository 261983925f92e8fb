/*
 * Checks and collects a group of loaded binaries. AreValid is false for an empty group or for any
 * invalid member. TryGetBinaries stops at the first binary it cannot get and leaves the output
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting
{
    public static class BinaryFileInfoExtensions
    {
        public static bool AreValid(this IEnumerable<BinaryFileInfo> binaryFilesInfo)
        {
            if (binaryFilesInfo.Count() == 0 || binaryFilesInfo.Any(item => !item.IsValid))
            {
                return false;
            }
            return true;
        }

        public static bool TryGetBinaries(this IEnumerable<BinaryFileInfo> binaryFilesInfo, out IReadOnlyList<byte[]> binaries)
        {
            // Starts empty, so a failed call never exposes a partial list.
            binaries = Enumerable.Empty<byte[]>().ToArray();
            var data = new List<byte[]>();

            foreach (var item in binaryFilesInfo)
            {
                if (!item.TryGetBin(out var bin))
                {
                    return false;
                }

                data.Add(bin);
            }

            binaries = data.ToArray();
            return true;
        }
    }
}
