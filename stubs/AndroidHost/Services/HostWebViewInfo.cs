// Stand-in for the web view info on Android (DroidWebViewInfo: the package and version of the system WebView): the
// host shows no web pages; it names the headless Xamarin.Forms platform instead.
using ObvaVex.Mobile.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Tells which web view the pages use.
    /// </summary>
    public class HostWebViewInfo : IWebViewInfo
    {
        public WebViewInfo GetCurrent()
        {
            return new WebViewInfo("AndroidHost.Headless", typeof(Xamarin.Forms.WebView).Assembly.GetName().Version?.ToString());
        }
    }
}
