/*
 * Builds a write-multiple-coils request: start address, coil count, byte count, then the coils
 * packed eight to a byte with the first coil in the lowest bit. The same layout is parsed back
 * from a frame. The answer to this request has a fixed length of six bytes, so the RTU transport
 * reads it without needing a byte count.
 */
using System;

namespace ObvaVex.Modbus.Message
{
    /// <summary>Write multiple coils (15): start address, count, byte count, the bits packed from the lowest bit.</summary>
    public class WriteMultipleCoilsRequest : ModbusMessage
    {
        public WriteMultipleCoilsRequest()
        {
        }

        public WriteMultipleCoilsRequest(byte slaveAddress, ushort startAddress, bool[] coils)
            : base(slaveAddress, ModbusFunctionCodes.WriteMultipleCoils)
        {
            // The count must be 1 to 1968; the largest count packs into 246 data bytes.
            if (coils == null || coils.Length == 0 || coils.Length > 1968)
                throw new ArgumentException("1 to 1968 coils can be written at once", nameof(coils));

            StartAddress = startAddress;
            Coils = coils;
            // The byte count rounds up: 10 coils take 2 bytes, and the last 6 bits stay zero.
            int bytes = (coils.Length + 7) / 8;
            var data = new byte[5 + bytes];
            data[0] = (byte)(startAddress >> 8);
            data[1] = (byte)startAddress;
            data[2] = (byte)(coils.Length >> 8);
            data[3] = (byte)coils.Length;
            data[4] = (byte)bytes;
            // Coil i sets bit i % 8 of coil byte i / 8, so coil 9 is bit 1 of the second coil
            // byte.
            for (int i = 0; i < coils.Length; i++)
                if (coils[i])
                    data[5 + i / 8] |= (byte)(1 << (i % 8));
            Data = data;
        }

        public override int MinimumFrameSize => 7;

        public ushort StartAddress { get; private set; }

        public bool[] Coils { get; private set; } = new bool[0];

        /// <summary>
        /// The answer echoes the slave address, function code, start address and count, which is 6
        /// bytes before the CRC.
        /// </summary>
        public override int GetRtuResponseLength(byte[] head) => 6;

        protected override void InitializeUnique(byte[] frame)
        {
            StartAddress = ReadUInt16(frame, 2);
            int count = ReadUInt16(frame, 4);
            // Coil bits start at offset 7, after the byte count at offset 6. The byte count itself
            // is not read; the length check uses the coil count instead.
            if (frame.Length < 7 + (count + 7) / 8)
                throw new FormatException("Modbus coil write request shorter than its count");
            Coils = new bool[count];
            for (int i = 0; i < count; i++)
                Coils[i] = (frame[7 + i / 8] & (1 << (i % 8))) != 0;
        }
    }
}
