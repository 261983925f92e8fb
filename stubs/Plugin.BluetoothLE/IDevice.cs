// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
using System;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// A Bluetooth LE peripheral.
    /// </summary>
    public interface IDevice
    {
        /// <summary>Gets the id of the device, stable across scans.</summary>
        Guid Uuid { get; }

        /// <summary>Gets the name of the device.</summary>
        string Name { get; }

        /// <summary>
        /// Connects: emits the device once the link is up (at once if it already is), then completes; errors if the link cannot be opened.
        /// Disposing the subscription before that aborts the attempt.
        /// </summary>
        IObservable<IDevice> ConnectWait();

        /// <summary>Closes the link, if open.</summary>
        void CancelConnection();

        /// <summary>Emits the device each time its link goes down, whoever closed it.</summary>
        IObservable<IDevice> WhenDisconnected();

        /// <summary>Emits each GATT service of the connected device, then completes; errors if not connected.</summary>
        IObservable<IGattService> DiscoverServices();

        /// <summary>Emits the service with the id, then completes (empty if the device has none); errors if not connected.</summary>
        IObservable<IGattService> GetKnownService(Guid serviceUuid);

        /// <summary>Emits the signal strength of the link in dBm, then completes; errors if not connected.</summary>
        IObservable<int> ReadRssi();
    }
}
