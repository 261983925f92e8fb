/*
 * Opens a file from the app's bundled Android assets as a stream, through the current activity's
 * asset manager.
 */
using System.IO;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class AssetsReader : IAssetsOrBundleResourcesReader
    {
        public Stream GetBytes(string path) => Xamarin.Essentials.Platform.CurrentActivity.Assets.Open(path);
    }
}
