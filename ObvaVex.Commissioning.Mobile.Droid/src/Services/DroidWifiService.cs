/*
 * Reports Wi-Fi state on Android and raises a property change for IsWifiEnabled whenever
 * Xamarin.Essentials signals a connectivity change, so bound views re-read it. The WifiManager and
 * ConnectivityManager are fetched from the current activity on first use and cached for the
 * instance's lifetime. The constructor subscribes to the static connectivity event and OnDispose
 * unsubscribes.
 */
using System;
using Android.Net;
using Android.Net.Wifi;
using Java.Net;
using Xamarin.Essentials;
using System.Linq;
using ObvaVex.Components.Entities;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidWifiService : NotificableEntity, IWifiService
    {
        #region Private members

        private WifiManager wifiManager;
        private ConnectivityManager connectivityManager;

        private WifiManager WifiManager => wifiManager ??= (WifiManager)Platform.CurrentActivity.GetSystemService(Android.Content.Context.WifiService);
        private ConnectivityManager ConnectivityManager => connectivityManager ??= (ConnectivityManager)Platform.CurrentActivity.GetSystemService(Android.Content.Context.ConnectivityService);

        #endregion

        #region Properties

        public bool IsWifiEnabled => WifiManager.IsWifiEnabled;

        #endregion

        #region Constructors

        public DroidWifiService()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        #endregion

        #region Public methods

        public bool IsWifiConnected()
        {
            // True if any network the system knows has Wi-Fi or Wi-Fi Aware transport; networks
            // whose capabilities come back null are skipped, and an empty list gives false.
            return ConnectivityManager.GetAllNetworks().Any(n => 
            { 
                var cap = ConnectivityManager.GetNetworkCapabilities(n);
                return cap != null && (cap.HasTransport(TransportType.Wifi) || cap.HasTransport(TransportType.WifiAware));
            });
        }

        public void NavigateToSettings()
        {
            Platform.CurrentActivity.StartActivity(new Android.Content.Intent(global::Android.Provider.Settings.ActionWifiSettings));
        }

        #endregion

        #region Entity methods

        protected override void OnDispose()
        {
            base.OnDispose();
            // Without this, the static event would keep the instance alive and keep raising
            // changes after disposal.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            OnPropertyChanged(nameof(this.IsWifiEnabled));
        }

        #endregion

        #region Helper Class

        /// <summary>
        /// Forwards every broadcast it receives to OnReceiveCompleted without looking at the
        /// intent.
        /// </summary>
        class WifiMonitor : global::Android.Content.BroadcastReceiver
        {
            public override void OnReceive(global::Android.Content.Context context, Android.Content.Intent intent)
            {
                OnReceiveCompleted?.Invoke(this, EventArgs.Empty);
            }
            public event EventHandler OnReceiveCompleted;
        }
        
        /// <summary>
        /// Runs the base handling before calling CustomOnAvailable with the network that became
        /// available.
        /// </summary>
        class CustomNetworkCallback : ConnectivityManager.NetworkCallback
        {
            public Action<Network> CustomOnAvailable { get; set; }

            public override void OnAvailable(Network network)
            {
                base.OnAvailable(network);
                CustomOnAvailable?.Invoke(network);
            }
        }
        #endregion
    }
}
