// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
using System;
using System.Reactive.Linq;

namespace Plugin.BluetoothLE.StandIn
{
    /// <summary>
    /// A GATT characteristic of a stand-in device; the device gives what reading, writing and notifying do on a link.
    /// </summary>
    internal sealed class StandInGattCharacteristic : IGattCharacteristic
    {
        /// <summary>The longest value an attribute can hold.</summary>
        private const int MaxValueLength = 512;

        private readonly StandInDevice device;
        private readonly Func<StandInDevice.Link, byte[]> read;
        private readonly Action<StandInDevice.Link, byte[]> write;
        private readonly Func<StandInDevice.Link, IObservable<byte[]>> notifications;

        /// <summary>Creates a characteristic; a null handler means it cannot be read, written or notified.</summary>
        public StandInGattCharacteristic(StandInDevice device, Guid uuid,
            Func<StandInDevice.Link, byte[]> read,
            Action<StandInDevice.Link, byte[]> write,
            Func<StandInDevice.Link, IObservable<byte[]>> notifications)
        {
            this.device = device;
            this.read = read;
            this.write = write;
            this.notifications = notifications;
            Uuid = uuid;
        }

        /// <summary>Gets the id of the characteristic.</summary>
        public Guid Uuid { get; }

        /// <inheritdoc/>
        public IObservable<CharacteristicGattResult> Read()
        {
            return Observable.Defer(() =>
            {
                var link = device.RequireLink();
                if (read == null)
                    throw new InvalidOperationException($"Characteristic {Uuid} cannot be read.");
                return Observable.Return(new CharacteristicGattResult((byte[])read(link).Clone()));
            });
        }

        /// <inheritdoc/>
        public IObservable<CharacteristicGattResult> WriteWithoutResponse(byte[] value)
        {
            return Observable.Defer(() =>
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (value.Length > MaxValueLength)
                    throw new ArgumentException($"A value holds at most {MaxValueLength} bytes.", nameof(value));
                var link = device.RequireLink();
                if (write == null)
                    throw new InvalidOperationException($"Characteristic {Uuid} cannot be written.");

                var copy = (byte[])value.Clone();
                write(link, copy);
                return Observable.Return(new CharacteristicGattResult(copy));
            });
        }

        /// <inheritdoc/>
        public IObservable<CharacteristicGattResult> RegisterAndNotify()
        {
            return Observable.Defer(() =>
            {
                var link = device.RequireLink();
                if (notifications == null)
                    throw new InvalidOperationException($"Characteristic {Uuid} does not notify.");
                return notifications(link).Select(value => new CharacteristicGattResult((byte[])value.Clone()));
            });
        }
    }
}
