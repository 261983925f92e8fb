// Stand-in for the connectivity profiles that Xamarin.Essentials reports on Android (read by the app's
// DefaultConnectivityProfilesService; Essentials has no implementation on this machine): this machine's network stands
// for the phone's Wi-Fi, as in HostWifiService, and there is no cellular network.
using System.Linq;
using System.Net.NetworkInformation;
using ObvaVex.Components.Services;

namespace AndroidHost.Services
{
    /// <summary>
    /// Tells which kinds of network connection are available.
    /// </summary>
    public class HostConnectivityProfilesService : IConnectivityProfilesService
    {
        public bool IsCellularConnectionAvailable() => false;

        public bool IsWifiConnectionAvailable()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(item => item.OperationalStatus == OperationalStatus.Up
                && item.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}
