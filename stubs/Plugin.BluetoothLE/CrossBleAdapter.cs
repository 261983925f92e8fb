// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
// Its devices are the controller stand-ins named in the setting OBVAVEX_BLE_DEVICES (see StandIn/StandInAdapter.cs).
using Plugin.BluetoothLE.StandIn;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// Entry point to the Bluetooth LE adapter of the machine.
    /// </summary>
    public static class CrossBleAdapter
    {
        /// <summary>Gets the adapter: one for the process.</summary>
        public static IAdapter Current { get; } = new StandInAdapter();
    }
}
