// Stand-in for the Wi-Fi service on Android (DroidWifiService): this machine's network stands for the phone's Wi-Fi;
// it is on and connected while a network interface other than loopback is up. Opening the Wi-Fi settings is logged.
using System.Linq;
using System.Net.NetworkInformation;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components.Entities;

namespace AndroidHost.Services
{
    /// <summary>
    /// Tells whether Wi-Fi is on and connected.
    /// </summary>
    public class HostWifiService : NotificableEntity, IWifiService
    {
        public HostWifiService()
        {
            NetworkChange.NetworkAvailabilityChanged += NetworkChanged;
        }

        public bool IsWifiEnabled => IsWifiConnected();

        public bool IsWifiConnected()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(item => item.OperationalStatus == OperationalStatus.Up
                && item.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        public void NavigateToSettings()
        {
            HostLog.Write("open Wi-Fi settings");
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            NetworkChange.NetworkAvailabilityChanged -= NetworkChanged;
        }

        private void NetworkChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            OnPropertyChanged(nameof(IsWifiEnabled));
        }
    }
}
