namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    /// <summary>
    /// Application part of the NFC tag header, present from header version 2 (4 bytes, right after the
    /// <see cref="StoneNFCHeader"/>): NFC-disabled flag u8 at 0 (1: the device refuses the application's NFC access),
    /// written-from-RF flag u8 at 1 (1: the application wrote the data area over NFC), two spare bytes.
    /// </summary>
    public class ApplicationNFCHeader
    {
        /// <summary>Size in bytes of this part.</summary>
        public static int Size => 4;

        /// <summary>1 when the device disabled the NFC access of the application.</summary>
        public byte ApplicationNFCDisabled { get; set; }

        /// <summary>1 when the data area was written over NFC (RF side).</summary>
        public byte WrittenFromRF { get; set; }

        /// <summary>Reads this part from <paramref name="data"/> at <paramref name="offset"/>.</summary>
        public void Load(byte[] data, int offset)
        {
            ApplicationNFCDisabled = data[offset];
            WrittenFromRF = data[offset + 1];
        }

        /// <summary>The <see cref="Size"/> bytes of this part.</summary>
        public byte[] GetBytes()
        {
            return new byte[] { ApplicationNFCDisabled, WrittenFromRF, 0, 0 };
        }
    }
}
