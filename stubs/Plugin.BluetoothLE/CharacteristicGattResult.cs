// Stand-in for the library Plugin.BluetoothLE (not on NuGet), written from its callers.
namespace Plugin.BluetoothLE
{
    /// <summary>
    /// The value of a characteristic read, written or notified.
    /// </summary>
    public class CharacteristicGattResult
    {
        /// <summary>Creates a result.</summary>
        public CharacteristicGattResult(byte[] data)
        {
            Data = data;
        }

        /// <summary>Gets the value.</summary>
        public byte[] Data { get; }
    }
}
