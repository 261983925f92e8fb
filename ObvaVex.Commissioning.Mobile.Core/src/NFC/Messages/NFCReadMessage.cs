using System;
using ObvaVex.Commissioning.Mobile.NFC.DataModels;

namespace ObvaVex.Commissioning.Mobile.NFC.Messages
{
    /// <summary>
    /// A request to read the tag memory.
    /// </summary>
    public class NFCReadMessage : NFCMessage
    {
        /// <summary>The bytes read, from offset 0.</summary>
        public NFCData NFCData { get; set; } = new NFCData();

        /// <summary>Number of bytes to read (header, data area and CRC).</summary>
        public uint DataLen { get; set; }

        /// <summary>Progress of the read: bytes done, bytes in all.</summary>
        public Action<double, double> ActionProgress { get; set; }
    }
}
