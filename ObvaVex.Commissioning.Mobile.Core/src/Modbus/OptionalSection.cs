using System;
using System.Linq;
using System.Text;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// An optional section of a report slave id answer: type, version, length and payload. The types the app reads
    /// have their own class (<see cref="Create"/> picks it); a payload shorter than its layout leaves the missing fields at their defaults.
    /// </summary>
    public class OptionalSection
    {
        /// <summary>Size of type, version and length.</summary>
        public const int HeaderSize = 4;

        public byte Type { get; private set; }

        public byte Version { get; private set; }

        public ushort Lenght { get; private set; }

        public byte[] Payload { get; private set; } = new byte[0];

        /// <summary>The kind of section (<see cref="OptionalSectionType.NONE"/> for a type the app does not know).</summary>
        public OptionalSectionType SectionType => Enum.IsDefined(typeof(OptionalSectionType), (int)Type) ? (OptionalSectionType)Type : OptionalSectionType.NONE;

        /// <summary>The section of <paramref name="type"/>, read from <paramref name="payload"/>.</summary>
        public static OptionalSection Create(byte type, byte version, byte[] payload)
        {
            OptionalSection section;
            switch ((OptionalSectionType)type)
            {
                case OptionalSectionType.v2_Legacy_PJ_Firmware:
                    section = new LegacyPJFirmwareOptionalSection();
                    break;
                case OptionalSectionType.v3_Standard:
                    section = new StandardOptionalSection();
                    break;
                case OptionalSectionType.v3_Applica:
                    section = new ApplicaOptionalSection();
                    break;
                case OptionalSectionType.v3_pCO:
                    section = new PcoOptionalSection();
                    break;
                default:
                    section = new OptionalSection();
                    break;
            }
            section.Type = type;
            section.Version = version;
            section.Payload = payload ?? new byte[0];
            section.Lenght = (ushort)section.Payload.Length;
            section.Read(new PayloadReader(section.Payload));
            return section;
        }

        /// <summary>Reads the fields of a concrete section from its payload.</summary>
        protected virtual void Read(PayloadReader reader)
        {
        }

        /// <summary>Reads big-endian fields one after the other; past the end it gives defaults.</summary>
        protected class PayloadReader
        {
            private readonly byte[] payload;
            private int offset;

            public PayloadReader(byte[] payload)
            {
                this.payload = payload;
            }

            private byte[] Take(int count)
            {
                byte[] result = new byte[count];
                if (offset < payload.Length)
                    Array.Copy(payload, offset, result, 0, Math.Min(count, payload.Length - offset));
                offset += count;
                return result;
            }

            public byte ReadByte() => Take(1)[0];

            public ushort ReadUInt16()
            {
                byte[] bytes = Take(2);
                return (ushort)(bytes[0] << 8 | bytes[1]);
            }

            public ulong ReadUInt64() => Take(8).Aggregate(0UL, (value, b) => value << 8 | b);

            public Guid ReadGuid() => new Guid(Take(16));

            public byte[] ReadBytes(int count) => Take(count);

            /// <summary>An ASCII text of <paramref name="count"/> bytes, up to its first NUL.</summary>
            public string ReadText(int count) => Encoding.ASCII.GetString(Take(count)).Split('\0')[0];
        }
    }

    /// <summary>Legacy firmware identity (v2): serial number (u64), OEM id, project id, machine code (the rest, ASCII).</summary>
    public class LegacyPJFirmwareOptionalSection : OptionalSection
    {
        public ulong UUIDPribero { get; private set; }

        public Guid OemID { get; private set; }

        public Guid ProjectID { get; private set; }

        public string MachineCode { get; private set; }

        protected override void Read(PayloadReader reader)
        {
            UUIDPribero = reader.ReadUInt64();
            OemID = reader.ReadGuid();
            ProjectID = reader.ReadGuid();
            MachineCode = reader.ReadText(Math.Max(0, Lenght - 40));
        }
    }

    /// <summary>Standard identity (v3): serial number (u64).</summary>
    public class StandardOptionalSection : OptionalSection
    {
        public ulong UUIDPribero { get; private set; }

        protected override void Read(PayloadReader reader)
        {
            UUIDPribero = reader.ReadUInt64();
        }
    }

    /// <summary>
    /// Application identity (v3): project id, OEM id, override OEM id, machine code and override machine code (16 ASCII
    /// bytes each), project release (16 ASCII bytes), layout id (u16), layout CRC (4 bytes), unit-of-measure zone (u8).
    /// </summary>
    public class ApplicaOptionalSection : OptionalSection
    {
        public Guid ProjectID { get; private set; }

        public Guid OemID { get; private set; }

        /// <summary>The OEM id that replaces <see cref="OemID"/> when valid (white label).</summary>
        public Guid OvOemID { get; private set; }

        public string MachineCode { get; private set; }

        /// <summary>The machine code that replaces <see cref="MachineCode"/> when <see cref="OvOemID"/> is valid.</summary>
        public string OvMachineCode { get; private set; }

        public string ProjectRelease { get; private set; }

        /// <summary>The parameter layout the device uses.</summary>
        public ushort LayoutID { get; private set; }

        /// <summary>CRC of that layout, to match against the layout files.</summary>
        public byte[] LayoutCRC { get; private set; } = new byte[4];

        /// <summary>The unit-of-measure zone the device shows.</summary>
        public byte UnityOfMeasurement { get; private set; }

        protected override void Read(PayloadReader reader)
        {
            ProjectID = reader.ReadGuid();
            OemID = reader.ReadGuid();
            OvOemID = reader.ReadGuid();
            MachineCode = reader.ReadText(16);
            OvMachineCode = reader.ReadText(16);
            ProjectRelease = reader.ReadText(16);
            LayoutID = reader.ReadUInt16();
            LayoutCRC = reader.ReadBytes(4);
            UnityOfMeasurement = reader.ReadByte();
        }
    }

    /// <summary>pCO supervisor settings (v3): protocol (u8) and BMS extension (u8), which move the register offsets.</summary>
    public class PcoOptionalSection : OptionalSection
    {
        public byte ProtocolKind { get; private set; }

        public byte SupervisorExtension { get; private set; }

        protected override void Read(PayloadReader reader)
        {
            ProtocolKind = reader.ReadByte();
            SupervisorExtension = reader.ReadByte();
        }
    }
}
