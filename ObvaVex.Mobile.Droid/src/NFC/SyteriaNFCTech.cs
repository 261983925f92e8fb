/*
 * Tag technologies the adapter handles, with Unknown meaning any other technology.
 */
namespace ObvaVex.Mobile.NFC {
    public enum SyteriaNFCTech {
        Unknown,
        MifareUltralight,
        NfcV
    }
}
