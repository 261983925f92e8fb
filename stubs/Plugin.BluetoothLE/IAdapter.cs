// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
using System;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// A Bluetooth LE adapter (central role).
    /// </summary>
    public interface IAdapter
    {
        /// <summary>
        /// Scans for advertising peripherals: emits a result each time a device advertises, until the subscription is disposed.
        /// </summary>
        IObservable<IScanResult> Scan();

        /// <summary>
        /// Looks up a device by its id: emits it if the adapter knows it, then completes (empty when it does not).
        /// </summary>
        IObservable<IDevice> GetKnownDevice(Guid deviceId);
    }
}
