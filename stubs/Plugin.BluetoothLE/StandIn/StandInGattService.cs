// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
using System;
using System.Linq;
using System.Reactive.Linq;

namespace Plugin.BluetoothLE.StandIn
{
    /// <summary>
    /// A GATT service of a stand-in device.
    /// </summary>
    internal sealed class StandInGattService : IGattService
    {
        private readonly StandInDevice device;
        private readonly StandInGattCharacteristic[] characteristics;

        /// <summary>Creates a service with its characteristics.</summary>
        public StandInGattService(StandInDevice device, Guid uuid, string description, StandInGattCharacteristic[] characteristics)
        {
            this.device = device;
            this.characteristics = characteristics;
            Uuid = uuid;
            Description = description;
        }

        /// <summary>Gets the id of the service.</summary>
        public Guid Uuid { get; }

        /// <inheritdoc/>
        public string Description { get; }

        /// <inheritdoc/>
        public IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds)
        {
            return Observable.Defer(() =>
            {
                device.RequireLink();
                return characteristics
                    .Where(c => characteristicIds != null && characteristicIds.Contains(c.Uuid))
                    .ToObservable<IGattCharacteristic>();
            });
        }
    }
}
