using System;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    /// <summary>
    /// OEM part of the NFC tag header (128 bytes, the layout of the device's OEM information; little-endian, texts
    /// ASCII padded with zeros): OEM id (GUID, 16) at 0, machine code (20) at 16, overriding OEM id (GUID, 16) at 36,
    /// overriding machine code (20) at 52, three OEM fields (16 each) at 72, 88 and 104, production date u32 (device
    /// time, seconds since 1970) at 120, four spare bytes. The overriding pair counts when its id is not empty.
    /// </summary>
    public class OEMInfoNFCHeader
    {
        private const int MachineCodeLength = 20;
        private const int FieldLength = 16;

        /// <summary>Size in bytes of this part.</summary>
        public static int Size => 128;

        /// <summary>OEM id.</summary>
        public Guid OEMId { get; set; }

        /// <summary>Machine code.</summary>
        public string MachineCode { get; set; }

        /// <summary>Overriding OEM id (empty when not set).</summary>
        public Guid OvOEMId { get; set; }

        /// <summary>Overriding machine code.</summary>
        public string OvMachineCode { get; set; }

        /// <summary>First OEM field.</summary>
        public string OEMField1 { get; set; }

        /// <summary>Second OEM field.</summary>
        public string OEMField2 { get; set; }

        /// <summary>Third OEM field.</summary>
        public string OEMField3 { get; set; }

        /// <summary>Production date, in device time (seconds since 1970-01-01).</summary>
        public uint OEMProductionDate { get; set; }

        /// <summary>Reads this part from <paramref name="data"/> at <paramref name="offset"/>.</summary>
        public void Load(byte[] data, int offset)
        {
            OEMId = new Guid(Slice(data, offset, 16));
            MachineCode = ReadText(data, offset + 16, MachineCodeLength);
            OvOEMId = new Guid(Slice(data, offset + 36, 16));
            OvMachineCode = ReadText(data, offset + 52, MachineCodeLength);
            OEMField1 = ReadText(data, offset + 72, FieldLength);
            OEMField2 = ReadText(data, offset + 88, FieldLength);
            OEMField3 = ReadText(data, offset + 104, FieldLength);
            OEMProductionDate = BitConverter.ToUInt32(data, offset + 120);
        }

        /// <summary>The <see cref="Size"/> bytes of this part; longer texts are cut.</summary>
        public byte[] GetBytes()
        {
            var data = new byte[Size];
            Buffer.BlockCopy(OEMId.ToByteArray(), 0, data, 0, 16);
            WriteText(data, 16, MachineCodeLength, MachineCode);
            Buffer.BlockCopy(OvOEMId.ToByteArray(), 0, data, 36, 16);
            WriteText(data, 52, MachineCodeLength, OvMachineCode);
            WriteText(data, 72, FieldLength, OEMField1);
            WriteText(data, 88, FieldLength, OEMField2);
            WriteText(data, 104, FieldLength, OEMField3);
            Buffer.BlockCopy(BitConverter.GetBytes(OEMProductionDate), 0, data, 120, 4);
            return data;
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            var result = new byte[length];
            Buffer.BlockCopy(data, offset, result, 0, length);
            return result;
        }

        internal static string ReadText(byte[] data, int offset, int length)
        {
            return Encoding.ASCII.GetString(data, offset, length).TrimEnd('\0');
        }

        internal static void WriteText(byte[] data, int offset, int length, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            Buffer.BlockCopy(bytes, 0, data, offset, Math.Min(length, bytes.Length));
        }
    }
}
