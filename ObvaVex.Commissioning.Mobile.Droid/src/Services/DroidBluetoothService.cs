/*
 * Opens the system Bluetooth settings screen from the current activity, so the user switches
 * Bluetooth on there.
 */
using Android.Content;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidBluetoothService : IBluetoothService
    {
        public void Enable()
        {
            Xamarin.Essentials.Platform.CurrentActivity.StartActivity(new Intent(Android.Provider.Settings.ActionBluetoothSettings));
        }
    }
}
