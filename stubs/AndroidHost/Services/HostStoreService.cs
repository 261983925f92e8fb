// Stand-in for the store service on Android (DroidStoreService, which opens the app's page in the app store): there is
// no store here, the request is logged.
using ObvaVex.Commissioning.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Opens the app's page in the app store.
    /// </summary>
    public class HostStoreService : IStoreService
    {
        public void NavigateToStore()
        {
            HostLog.Write($"open store page market://details?id={BraneTorHead.PackageName}");
        }
    }
}
