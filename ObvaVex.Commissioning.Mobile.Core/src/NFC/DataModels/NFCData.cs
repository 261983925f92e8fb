namespace ObvaVex.Commissioning.Mobile.NFC.DataModels
{
    /// <summary>
    /// A run of bytes of the NFC tag memory.
    /// </summary>
    public class NFCData
    {
        /// <summary>Offset of the first byte in the tag memory.</summary>
        public uint Offset { get; set; }

        /// <summary>The bytes (empty until read).</summary>
        public byte[] Data { get; set; } = new byte[0];
    }
}
