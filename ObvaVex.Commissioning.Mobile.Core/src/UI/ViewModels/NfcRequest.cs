/*
 * NFC request kinds, with None as the zero default.
 */
namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public enum NfcRequest
    {
        None,
        Auth,
        Read,
        Write
    }
}
