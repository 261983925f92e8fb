/*
 * Supplies the base URL that points at the app's bundled Android assets.
 */
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidBaseUrl: IBaseUrl
    {
        public string Get() => "file:///android_asset/";
    }
}
