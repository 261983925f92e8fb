using ObvaVex.Commissioning.Mobile.Resources;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    /// <summary>
    /// First part of the NFC tag header (4 bytes at offset 0): the header version (u8: 1, or 2 when the
    /// <see cref="ApplicationNFCHeader"/> follows the other parts), then three spare bytes.
    /// </summary>
    public class GeneralNFCHeader
    {
        /// <summary>Size in bytes of this part.</summary>
        public static int Size => 4;

        /// <summary>Header version: 1 or 2.</summary>
        public byte Version { get; set; } = 2;

        /// <summary>
        /// Reads this part from the start of <paramref name="data"/>.
        /// </summary>
        /// <param name="data">Tag bytes from offset 0.</param>
        /// <param name="error">Why the data is not a valid header (null when it is).</param>
        /// <returns><c>true</c> if the data holds a known header version.</returns>
        public bool TryLoad(byte[] data, out string error)
        {
            if (data == null || data.Length < Size)
            {
                error = ApplicaStrings.NotEnoughDataReceived;
                return false;
            }
            if (data[0] != 1 && data[0] != 2)
            {
                error = $"NFC header: unknown version {data[0]}";
                return false;
            }
            Version = data[0];
            error = null;
            return true;
        }

        /// <summary>The <see cref="Size"/> bytes of this part.</summary>
        public byte[] GetBytes()
        {
            var data = new byte[Size];
            data[0] = Version;
            return data;
        }
    }
}
