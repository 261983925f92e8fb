/*
 * A contract that turns Bluetooth on.
 */
namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IBluetoothService
    {
        void Enable();
    }
}
