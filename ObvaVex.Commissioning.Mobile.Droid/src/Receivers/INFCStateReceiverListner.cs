/*
 * Callbacks to report that NFC has become available or unavailable.
 */
namespace ObvaVex.Commissioning.Mobile.Droid.Receivers
{
    public interface INFCStateReceiverListner
    {
        void NFCAvailable();
        void NFCUnavailable();
    }
}
