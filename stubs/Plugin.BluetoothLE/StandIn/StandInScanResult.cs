// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
namespace Plugin.BluetoothLE.StandIn
{
    /// <summary>
    /// One advertisement of a stand-in device: its name and manufacturer data at the time of the scan round.
    /// </summary>
    internal sealed class StandInScanResult : IScanResult, IAdvertisementData
    {
        /// <summary>Creates the advertisement of the device as it is now.</summary>
        public StandInScanResult(StandInDevice device)
        {
            Device = device;
            LocalName = device.Name;
            ManufacturerData = device.ManufacturerData;
        }

        /// <inheritdoc/>
        public IDevice Device { get; }

        /// <inheritdoc/>
        public IAdvertisementData AdvertisementData => this;

        /// <inheritdoc/>
        public string LocalName { get; }

        /// <inheritdoc/>
        public byte[] ManufacturerData { get; }
    }
}
