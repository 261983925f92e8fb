/*
 * Represents a register read answer. It is either built from values, which encodes a byte count
 * and then each register high byte first, or parsed from a received frame through Initialize. When
 * parsed, Registers comes from the frame and its byte count, independent of what the request
 * asked.
 */
using System;

namespace ObvaVex.Modbus.Message
{
    /// <summary>Answer to a register read: byte count, then the registers big-endian.</summary>
    public class ReadHoldingRegistersResponse : ModbusMessage
    {
        public ReadHoldingRegistersResponse()
        {
        }

        public ReadHoldingRegistersResponse(byte functionCode, byte slaveAddress, ushort[] registers)
            : base(slaveAddress, functionCode)
        {
            Registers = registers;
            var data = new byte[1 + registers.Length * 2];
            // The count is in bytes, two per register, so 3 registers give 6 and 7 data bytes in
            // all.
            data[0] = (byte)(registers.Length * 2);
            for (int i = 0; i < registers.Length; i++)
            {
                data[1 + i * 2] = (byte)(registers[i] >> 8);
                data[2 + i * 2] = (byte)registers[i];
            }
            Data = data;
        }

        /// <summary>
        /// Slave address, function code and byte count make 3, so an answer with zero registers is
        /// accepted.
        /// </summary>
        public override int MinimumFrameSize => 3;

        public byte ByteCount => Data.Length > 0 ? Data[0] : (byte)0;

        public ushort[] Registers { get; private set; } = new ushort[0];

        protected override void InitializeUnique(byte[] frame)
        {
            int count = frame[2];
            // An odd byte count cannot hold whole registers, and a frame shorter than 3 plus the
            // count would be read past its end. Both cases throw a FormatException, which the
            // transport retries.
            if (frame.Length < 3 + count || count % 2 != 0)
                throw new FormatException("Modbus register response shorter than its byte count");
            Registers = new ushort[count / 2];
            for (int i = 0; i < Registers.Length; i++)
                Registers[i] = ReadUInt16(frame, 3 + i * 2);
        }
    }
}
