/*
 * Tracks whether NFC is usable and pushes that state to registered listeners. The constructor
 * seeds the state from whether an adapter exists, each received broadcast reads the adapter again,
 * and the result goes to every listener as NFCAvailable or NFCUnavailable.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Nfc;

namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
    public class NFCStateReceiver : BroadcastReceiver
    {
        protected bool? active;
        protected List<INFCStateReceiverListner> Listeners { get; } = new List<INFCStateReceiverListner>();

        public NFCStateReceiver()
        {
            // A device without an NFC adapter starts inactive. A device with an adapter starts
            // active even if NFC is switched off, and stays so until the first broadcast re-reads
            // IsEnabled.
            if (NfcAdapter.GetDefaultAdapter(Application.Context) == null)
            {
                active = false;
            }
            else
            {
                active = true;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            NfcAdapter nfcAdapter = NfcAdapter.GetDefaultAdapter(Application.Context);
            if (nfcAdapter == null)
            {
                active = false;
                return;
            }

            active = nfcAdapter.IsEnabled;

            NotifyStateToAll();
        }

        void NotifyStateToAll()
        {
            foreach (var listener in Listeners)
            {
                NotifyState(listener);
            }
        }

        void NotifyState(INFCStateReceiverListner listener)
        {
            if (active == null || listener == null) return;

            if (active == true)
            {
                listener.NFCAvailable();
            }
            else
            {
                listener.NFCUnavailable();
            }
        }

        public void AddListener(INFCStateReceiverListner listener)
        {
            Listeners.Add(listener);
            // A new listener is told the current state at once, so it does not wait for the next
            // broadcast.
            NotifyState(listener);
        }

        public void RemoveListener(INFCStateReceiverListner listener)
        {
            Listeners.Remove(listener);
        }
    }
}
