/*
 * Callbacks to report that the network has become available or unavailable.
 */
namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
    public interface INetworkStateReceiverListener
    {
        void NetworkAvailable();
        void NetworkUnavailable();
    }
}
