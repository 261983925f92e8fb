// Stand-in for the base URL service on Android (DroidBaseUrl, "file:///android_asset/"): the host's assets folder.
using System;
using System.IO;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// The URL of the folder of the app's bundled assets.
    /// </summary>
    public class HostBaseUrl : IBaseUrl
    {
        public string Get()
        {
            return new Uri(HostAssetsReader.AssetsDirectory + Path.DirectorySeparatorChar).AbsoluteUri;
        }
    }
}
