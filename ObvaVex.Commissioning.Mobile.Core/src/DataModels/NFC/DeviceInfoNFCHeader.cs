using System;

namespace ObvaVex.Commissioning.Mobile.DataModels.NFC
{
    /// <summary>
    /// Device part of the NFC tag header (24 bytes, little-endian): serial number u64 at 0, firmware version u32 at 8,
    /// bootloader version u32 at 12 (both major * 10000 + minor * 1000 + build), hardware code u16 at 16,
    /// machine type u16 at 18, four spare bytes.
    /// </summary>
    public class DeviceInfoNFCHeader
    {
        /// <summary>Size in bytes of this part.</summary>
        public static int Size => 24;

        /// <summary>Serial number of the device.</summary>
        public ulong SerialNumber { get; set; }

        /// <summary>Firmware version.</summary>
        public uint FirmwareVersion { get; set; }

        /// <summary>Bootloader version.</summary>
        public uint BootloaderVersion { get; set; }

        /// <summary>Hardware code.</summary>
        public ushort HardwareCode { get; set; }

        /// <summary>Machine type.</summary>
        public ushort MachineType { get; set; }

        /// <summary>Reads this part from <paramref name="data"/> at <paramref name="offset"/>.</summary>
        public void Load(byte[] data, int offset)
        {
            SerialNumber = BitConverter.ToUInt64(data, offset);
            FirmwareVersion = BitConverter.ToUInt32(data, offset + 8);
            BootloaderVersion = BitConverter.ToUInt32(data, offset + 12);
            HardwareCode = BitConverter.ToUInt16(data, offset + 16);
            MachineType = BitConverter.ToUInt16(data, offset + 18);
        }

        /// <summary>The <see cref="Size"/> bytes of this part.</summary>
        public byte[] GetBytes()
        {
            var data = new byte[Size];
            Buffer.BlockCopy(BitConverter.GetBytes(SerialNumber), 0, data, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(FirmwareVersion), 0, data, 8, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(BootloaderVersion), 0, data, 12, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(HardwareCode), 0, data, 16, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(MachineType), 0, data, 18, 2);
            return data;
        }
    }
}
