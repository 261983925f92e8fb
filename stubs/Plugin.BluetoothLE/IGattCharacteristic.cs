// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
using System;

namespace Plugin.BluetoothLE
{
    /// <summary>
    /// A GATT characteristic of a connected device. Each operation runs when subscribed.
    /// </summary>
    public interface IGattCharacteristic
    {
        /// <summary>Reads the value: emits it, then completes; errors if not connected or not readable.</summary>
        IObservable<CharacteristicGattResult> Read();

        /// <summary>
        /// Writes the value without waiting for the device's acknowledgement: emits the written value once sent, then completes;
        /// errors if not connected, not writable, or the value is longer than an attribute can hold.
        /// </summary>
        IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value);

        /// <summary>
        /// Enables notifications and emits each notified value until the subscription is disposed; completes when the link goes down,
        /// errors if not connected or the characteristic does not notify.
        /// </summary>
        IObservable<CharacteristicGattResult> RegisterAndNotify();
    }
}
