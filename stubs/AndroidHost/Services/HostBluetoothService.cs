// Stand-in for the Bluetooth service on Android (DroidBluetoothService, which opens the system's Bluetooth settings).
// The Bluetooth LE stand-in (stubs/Plugin.BluetoothLE) has no radio to switch on: the request is logged.
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace AndroidHost.Services
{
    /// <summary>
    /// Asks the user to switch Bluetooth on.
    /// </summary>
    public class HostBluetoothService : IBluetoothService
    {
        public void Enable()
        {
            HostLog.Write("open Bluetooth settings (the Bluetooth LE stand-in is always on)");
        }
    }
}
