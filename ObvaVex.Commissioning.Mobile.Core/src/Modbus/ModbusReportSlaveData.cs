using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// The device identity in a report slave id answer, big-endian: slave id (u8), run indicator (u8, 0xFF running),
    /// hardware code (u16), machine type (u16), firmware release (u16), boot release (u16), application code (u32),
    /// application release (u16), four spare bytes, the number of optional sections (u8); then each optional section:
    /// type (u8, an <see cref="OptionalSectionType"/>), version (u8), length (u16), payload.
    /// </summary>
    public class ModbusReportSlaveData
    {
        /// <summary>Size of the basic block before the optional sections.</summary>
        public const int BasicSize = 21;

        /// <summary>The data bytes as received.</summary>
        public byte[] NetworkBytes { get; private set; }

        public byte SlaveId { get; private set; }

        /// <summary>True when the device runs its application (false in the bootloader).</summary>
        public bool RunIndicator { get; private set; }

        /// <summary>Hardware code; 0x01E9 while the device is in its bootloader.</summary>
        public ushort HWCode { get; private set; }

        public ushort MachineType { get; private set; }

        public ushort FWRelease { get; private set; }

        public ushort BootRelease { get; private set; }

        public uint ApplicationCode { get; private set; }

        public ushort ApplicationRelease { get; private set; }

        /// <summary>The optional sections, in the order received.</summary>
        public OptionalSection[] OptionalSections { get; private set; } = new OptionalSection[0];

        /// <summary>Reads the identity; null when <paramref name="bytes"/> is shorter than the basic block or a section overruns it.</summary>
        public static ModbusReportSlaveData Parse(byte[] bytes)
        {
            if (bytes == null || bytes.Length < BasicSize)
                return null;

            var data = new ModbusReportSlaveData
            {
                NetworkBytes = bytes,
                SlaveId = bytes[0],
                RunIndicator = bytes[1] == 0xFF,
                HWCode = ReadUInt16(bytes, 2),
                MachineType = ReadUInt16(bytes, 4),
                FWRelease = ReadUInt16(bytes, 6),
                BootRelease = ReadUInt16(bytes, 8),
                ApplicationCode = (uint)(ReadUInt16(bytes, 10) << 16 | ReadUInt16(bytes, 12)),
                ApplicationRelease = ReadUInt16(bytes, 14),
            };

            var sections = new List<OptionalSection>();
            int offset = BasicSize;
            for (int i = 0; i < bytes[BasicSize - 1]; i++)
            {
                if (offset + OptionalSection.HeaderSize > bytes.Length)
                    return null;
                int length = ReadUInt16(bytes, offset + 2);
                if (offset + OptionalSection.HeaderSize + length > bytes.Length)
                    return null;
                sections.Add(OptionalSection.Create(bytes[offset], bytes[offset + 1], bytes.Skip(offset + OptionalSection.HeaderSize).Take(length).ToArray()));
                offset += OptionalSection.HeaderSize + length;
            }
            data.OptionalSections = sections.ToArray();
            return data;
        }

        internal static ushort ReadUInt16(byte[] bytes, int index) => (ushort)(bytes[index] << 8 | bytes[index + 1]);
    }
}
