using System;
using ObvaVex.Commissioning.Mobile.DataModels.NFC;

namespace ObvaVex.Commissioning.Mobile.NFC.Events
{
    /// <summary>
    /// Event data carrying the header read from an NFC tag (null when none could be read).
    /// </summary>
    public class NFCHeaderEventArg : EventArgs
    {
        /// <summary>
        /// Creates the event data.
        /// </summary>
        /// <param name="nfcHeader">Header read.</param>
        public NFCHeaderEventArg(NFCHeader nfcHeader)
        {
            NfcHeader = nfcHeader;
        }

        /// <summary>Header read.</summary>
        public NFCHeader NfcHeader { get; }
    }
}
