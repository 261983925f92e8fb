// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
using System;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// A GATT service of a connected device.
    /// </summary>
    public interface IGattService
    {
        /// <summary>Gets the readable name of the service.</summary>
        string Description { get; }

        /// <summary>
        /// Emits each characteristic of the service whose id is given, then completes (empty if none); errors if the device is not connected.
        /// </summary>
        IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds);
    }
}
