/*
 * Puts the current activity into NFC reader mode for NfcA and NfcV tags through the platform
 * NfcAdapter. Initialize must run first: it fetches the default adapter and, when forced, sends
 * the user to NFC settings until NFC is on. It then enables reader mode with NFCSource as the
 * callback. IsNfcAvailable is set by CheckNFCAdapter and cleared by DisableNFCReaderMode, and
 * disposal turns reader mode off while the adapter is enabled.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.OS;
using IoC = ObvaVex.IoC;
using ObvaVex.Commissioning.Mobile.NFC;
using Xamarin.Essentials;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Core.Logging;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.NFC;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidNFCManager : BaseNFCManager
    {
        private NfcAdapter nfcAdapter;
        private IIntentsLauncher intentsLauncherActivity;

        /// <summary>
        /// Casts the current activity once on first access and reuses that instance afterwards.
        /// </summary>
        private IIntentsLauncher IntentsLauncherActivity
        {
            get { return intentsLauncherActivity ?? (intentsLauncherActivity = (IIntentsLauncher)Platform.CurrentActivity); }
        }

        public override bool IsNfcEnabled
        {
            get
            {
                // Reads the adapter directly, so it requires Initialize to have found one; a null
                // adapter throws here.
                return nfcAdapter.IsEnabled;
            }
        }
        public override bool IsNfcFeatureAvailable
        {
            get
            {
                return nfcAdapter != null;
            }
        }

        /// <summary>
        /// If NFC is off, this opens NFC settings and rechecks once that activity returns. It
        /// reopens settings each time NFC is still off, and every failed check shows the enable-NFC
        /// message.
        /// </summary>
        private void EnsureNfcEnabled()
        {
            IsNfcAvailable = CheckNFCAdapter();
            if (!IsNfcAvailable)
            {
                IntentsLauncherActivity.StartAsyncActivity(new Intent("android.settings.NFC_SETTINGS"), (resultCode, resultIntent) =>
                 {
                     IsNfcAvailable = CheckNFCAdapter();
                     if (!IsNfcAvailable)
                     {
                         EnsureNfcEnabled();
                     }
                 });
            }
        }

        public void DisableNFCReaderMode()
        {
            if (nfcAdapter != null)
            {
                try
                {
                    nfcAdapter.DisableReaderMode(Platform.CurrentActivity);
                }
                catch { }
                // Availability is cleared even when DisableReaderMode throws, since that exception
                // is swallowed.
                IsNfcAvailable = false;
            }
        }

        public void EnableNFCReaderMode()
        {
            // Reader mode is turned on only when NFCSource is a BaseNFCAdapter, which then
            // receives the tag callbacks. No extras bundle is passed.
            if (NFCSource is BaseNFCAdapter adapter)
                nfcAdapter.EnableReaderMode(Platform.CurrentActivity, adapter, NfcReaderFlags.NfcA | NfcReaderFlags.NfcV, null);
        }

        private bool CheckNFCAdapter()
        {
            if (nfcAdapter == null || !nfcAdapter.IsEnabled)
            {
                // The message call is not awaited, so the check returns false at once.
                DialogService.ShowMessageAsync(
                                               new DialogMessageSettings(
                                               ApplicaStrings.EnableNFCMessage,
                                               DialogMessageType.Error), 2000);
                return false;
            }
            return true;
        }

        public bool Initialize(bool force)
        {
            nfcAdapter = NfcAdapter.GetDefaultAdapter(Application.Context);
            if (nfcAdapter == null)
                return false;
            // Past the null check the feature is always present, so force alone decides whether
            // the user is prompted. Reader mode is enabled whether or not NFC is on.
            if (IsNfcFeatureAvailable && force)
            {
                EnsureNfcEnabled();
            }
            EnableNFCReaderMode();
            return true;
        }

        public override void Enable()
        {
            if (IsNfcFeatureAvailable && !IsNfcEnabled)
            {
                // Only opens the settings screen; it neither waits for the user nor rechecks.
                Platform.CurrentActivity.StartActivity(new Intent("android.settings.NFC_SETTINGS"));

            }
        }

        protected override void OnDispose()
        {
            if (nfcAdapter?.IsEnabled == true)
            {
                DisableNFCReaderMode();
            }
            base.OnDispose();
        }
    }
}
