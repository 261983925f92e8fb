using System;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    /// <summary>
    /// Project part of the NFC tag header (40 bytes, little-endian): project id (GUID, 16) at 0, project version
    /// (ASCII, 16, padded with zeros) at 16, CRC of the variables layout u32 at 32 (the <c>Crc</c> of the
    /// VariablesGeometry layout the data area follows), four spare bytes.
    /// </summary>
    public class StoneNFCHeader
    {
        private const int VersionLength = 16;

        /// <summary>Size in bytes of this part.</summary>
        public static int Size => 40;

        /// <summary>Project id.</summary>
        public Guid ProjectGuid { get; set; }

        /// <summary>Project version.</summary>
        public string ProjectVersion { get; set; }

        /// <summary>CRC of the variables layout of the data area.</summary>
        public uint VariablesGeometry { get; set; }

        /// <summary>Reads this part from <paramref name="data"/> at <paramref name="offset"/>.</summary>
        public void Load(byte[] data, int offset)
        {
            var guid = new byte[16];
            Buffer.BlockCopy(data, offset, guid, 0, 16);
            ProjectGuid = new Guid(guid);
            ProjectVersion = OEMInfoNFCHeader.ReadText(data, offset + 16, VersionLength);
            VariablesGeometry = BitConverter.ToUInt32(data, offset + 32);
        }

        /// <summary>The <see cref="Size"/> bytes of this part; a longer version is cut.</summary>
        public byte[] GetBytes()
        {
            var data = new byte[Size];
            Buffer.BlockCopy(ProjectGuid.ToByteArray(), 0, data, 0, 16);
            OEMInfoNFCHeader.WriteText(data, 16, VersionLength, ProjectVersion);
            Buffer.BlockCopy(BitConverter.GetBytes(VariablesGeometry), 0, data, 32, 4);
            return data;
        }
    }
}
