/*
 * A contract that opens a stream on a packaged resource path.
 */
namespace ObvaVex.Commissioning.Contracts
{
    using System.IO;

    public interface IAssetsOrBundleResourcesReader
    {
        Stream GetBytes(string path);
    }
}
