namespace ObvaVex.Mobile.NFC {
    public static class NFCTechs {
        /**
         * Android (ISO-DEP) tags have the {@link android.nfc.tech.IsoDep} technology.
         */
        public const string IsoDep = "android.nfc.tech.IsoDep";
        /**
         * Android (NFC-A) tags have the {@link android.nfc.tech.NfcA} technology.
         */
        public const string NfcA = "android.nfc.tech.NfcA";

        /**
         * Android (NFC-B) tags have the {@link android.nfc.tech.NfcB} technology.
         */
        public const string NfcB = "android.nfc.tech.NfcB";

        /**
         * Android (NFC-F) tags have the {@link android.nfc.tech.NfcF} technology.
         */
        public const string NfcF = "android.nfc.tech.NfcF";

        /**
         * Android (NFC-V) tags have the {@link android.nfc.tech.NfcV} technology.
         */
        public const string NfcV = "android.nfc.tech.NfcV";

        /**
         * Android (NDEF formatted) tags have the {@link android.nfc.tech.Ndef}
         * technology.
         */
        public const string Ndef = "android.nfc.tech.Ndef";

        /**
         * NDEF tags that are writable-capable for the currently defined
         * NDEF message have the {@link android.nfc.tech.NdefFormatable}
         * technology.
         * <p>
         * This includes NDEF tags that are factory formatted and can be made
         * NDEF capable, and tags already NDEF formatted.
         */
        public const string NdefFormatable = "android.nfc.tech.NdefFormatable";

        /**
         * Android (MIFARE Classic) tags have the {@link android.nfc.tech.MifareClassic} technology.
         */
        public const string MifareClassic = "android.nfc.tech.MifareClassic";

        /**
         * Android (MIFARE Ultralight) tags have the {@link android.nfc.tech.MifareUltralight} technology.
         */
        public const string MifareUltralight = "android.nfc.tech.MifareUltralight";
    }
}
