using System.Linq;
using ObvaVex.Components.Services;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Default implementation for <see cref="IConnectivityProfilesService"/> platform-dependent service.
    /// </summary>
    public class DefaultConnectivityProfilesService : IConnectivityProfilesService
    {
        /// <summary>
        /// Gets if cellular connection is available.
        /// </summary>
        public bool IsCellularConnectionAvailable() => Connectivity.ConnectionProfiles.Contains(ConnectionProfile.Cellular);

        /// <summary>
        /// Gets if wifi is available.
        /// </summary>
        public bool IsWifiConnectionAvailable() => Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
    }
}
