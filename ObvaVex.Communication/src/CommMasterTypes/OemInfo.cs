using System;
using System.Text;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// What the OEM wrote into a device (RT option OemInfo, 128 bytes, little-endian, texts ASCII padded with zeros):
    /// OEM id (GUID, 16) at 0, machine code (20) at 16, overriding OEM id (GUID, 16) at 36, overriding machine code
    /// (20) at 52, three OEM fields (16 each) at 72, 88 and 104, production date u32 (device time) at 120, four spare
    /// bytes. The overriding pair counts when its id is not empty. A value: the workspace's, before a device gave its
    /// own, is the empty one (the app reads it unchecked).
    /// </summary>
    public struct OemInfo
    {
        private const int Size = 128;
        private const int MachineCodeLength = 20;
        private const int FieldLength = 16;

        public OemInfo()
        {
        }

        public OemInfo(byte[] data)
        {
            OemId = new Guid(data.Slice(0, 16));
            MachineCode = ReadText(data, 16, MachineCodeLength);
            OV_OemID = new Guid(data.Slice(36, 16));
            OV_MachineCode = ReadText(data, 52, MachineCodeLength);
            OemField1 = ReadText(data, 72, FieldLength);
            OemField2 = ReadText(data, 88, FieldLength);
            OemField3 = ReadText(data, 104, FieldLength);
            ProductionDate = CommUtils.FromDeviceTime(BitConverter.ToUInt32(data, 120));
        }

        public Guid OemId { get; set; }

        public string MachineCode { get; set; }

        public Guid OV_OemID { get; set; }

        public string OV_MachineCode { get; set; }

        public string OemField1 { get; set; }

        public string OemField2 { get; set; }

        public string OemField3 { get; set; }

        public DateTime ProductionDate { get; set; }

        /// <summary>The 128 bytes of this information, as the device keeps them; longer texts are cut.</summary>
        public byte[] GetBytes()
        {
            var data = new byte[Size];
            Buffer.BlockCopy(OemId.ToByteArray(), 0, data, 0, 16);
            WriteText(data, 16, MachineCodeLength, MachineCode);
            Buffer.BlockCopy(OV_OemID.ToByteArray(), 0, data, 36, 16);
            WriteText(data, 52, MachineCodeLength, OV_MachineCode);
            WriteText(data, 72, FieldLength, OemField1);
            WriteText(data, 88, FieldLength, OemField2);
            WriteText(data, 104, FieldLength, OemField3);
            uint date = ProductionDate > CommUtils.FromDeviceTime(0) ? CommUtils.ToDeviceTime(ProductionDate) : 0;
            Buffer.BlockCopy(BitConverter.GetBytes(date), 0, data, 120, 4);
            return data;
        }

        private static string ReadText(byte[] data, int offset, int length)
        {
            return Encoding.ASCII.GetString(data, offset, length).TrimEnd('\0');
        }

        private static void WriteText(byte[] data, int offset, int length, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            Buffer.BlockCopy(bytes, 0, data, offset, Math.Min(length, bytes.Length));
        }
    }
}
