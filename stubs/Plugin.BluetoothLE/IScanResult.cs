// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
namespace Plugin.BluetoothLE
{
    /// <summary>
    /// One advertisement received while scanning.
    /// </summary>
    public interface IScanResult
    {
        /// <summary>Gets the device that advertised.</summary>
        IDevice Device { get; }

        /// <summary>Gets the content of the advertisement.</summary>
        IAdvertisementData AdvertisementData { get; }
    }

    /// <summary>
    /// The content of an advertisement.
    /// </summary>
    public interface IAdvertisementData
    {
        /// <summary>Gets the advertised local name, or null.</summary>
        string LocalName { get; }

        /// <summary>Gets the manufacturer specific data (company id first, little-endian), or null if none was advertised.</summary>
        byte[] ManufacturerData { get; }
    }
}
