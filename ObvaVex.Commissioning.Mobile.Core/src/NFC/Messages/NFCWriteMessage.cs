using System.Collections.Generic;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;

namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to write runs of bytes into the tag memory.
    /// </summary>
    public class NFCWriteMessage : NFCMessage
    {
        /// <summary>The runs to write, each at its offset in the tag.</summary>
        public IList<NFCData> NFCDatas { get; set; } = new List<NFCData>();

        /// <summary>Number of bytes of the data area composed for the write (data and CRC).</summary>
        public uint DataLen { get; set; }
    }
}
