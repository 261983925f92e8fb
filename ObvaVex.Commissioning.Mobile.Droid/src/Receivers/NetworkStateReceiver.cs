/*
 * Network callback that turns connectivity events into one connected flag and passes it to
 * listeners. Available, lost and capability-change events all rerun the same check against the
 * active network, whichever network raised the event. Every listener then gets NetworkAvailable or
 * NetworkUnavailable.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Net;

namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
    public class NetworkStateReceiver : ConnectivityManager.NetworkCallback
    {
        protected List<INetworkStateReceiverListener> listeners;
        /// <summary>
        /// Null until the first callback, meaning unknown. Listeners receive nothing while it stays
        /// null.
        /// </summary>
        protected bool? connected;
        protected Context context;

        public NetworkStateReceiver(Context context)
        {
            listeners = new List<INetworkStateReceiverListener>();
            connected = null;
            this.context = context;
        }

        public override void OnAvailable(Network network)
        {
            base.OnAvailable(network);
            OnStatusChanged();
        }

        public override void OnLost(Network network)
        {
            base.OnLost(network);
            OnStatusChanged();
        }

        public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
        {
            base.OnCapabilitiesChanged(network, networkCapabilities);
            OnStatusChanged();
        }

        void OnStatusChanged()
        {
            // A null context or a missing ConnectivityManager gives no capabilities, which counts
            // as disconnected.
            ConnectivityManager connectivityManager = context?.GetSystemService("connectivity") as ConnectivityManager;
            NetworkCapabilities actNw =
                        connectivityManager != null ?
                            connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork)
                            : null;
            // Connected only when an active network exists and reports the Internet capability.
            // With no active network the capabilities are null, so the flag is false.
            connected = actNw != null && actNw.HasCapability(NetCapability.Internet);
            NotifyStateToAll();
        }

        void NotifyStateToAll()
        {
            foreach (var listener in listeners)
            {
                NotifyState(listener);
            }
        }

        void NotifyState(INetworkStateReceiverListener listener)
        {
            if (connected == null || listener == null) return;

            if (connected == true)
            {
                listener.NetworkAvailable();
            }
            else
            {
                listener.NetworkUnavailable();
            }
        }

        public void AddListener(INetworkStateReceiverListener listener)
        {
            listeners.Add(listener);
            // Once a state is known, a newly added listener receives it immediately.
            NotifyState(listener);
        }

        public void RemoveListener(INetworkStateReceiverListener listener)
        {
            listeners.Remove(listener);
        }
    }
}
