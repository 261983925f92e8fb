/*
 * Builds a write-multiple-registers request: start address, register count, byte count, and the
 * values high byte first. The same layout is parsed back from a frame. The RTU answer has a fixed
 * length of six bytes. ValidateResponse checks that a WriteMultipleRegistersResponse reports the
 * same start address and register count that the request sent.
 */
using System;

namespace ObvaVex.Modbus.Message
{
    /// <summary>Write multiple registers (16): start address, count, byte count, the values big-endian.</summary>
    public class WriteMultipleRegistersRequest : ModbusMessage
    {
        public WriteMultipleRegistersRequest()
        {
        }

        public WriteMultipleRegistersRequest(byte slaveAddress, ushort startAddress, ushort[] registers)
            : base(slaveAddress, ModbusFunctionCodes.WriteMultipleRegisters)
        {
            // 123 registers take 246 data bytes, all counted by the single byte at data[4].
            if (registers == null || registers.Length == 0 || registers.Length > 123)
                throw new ArgumentException("1 to 123 registers can be written at once", nameof(registers));

            StartAddress = startAddress;
            Registers = registers;
            var data = new byte[5 + registers.Length * 2];
            data[0] = (byte)(startAddress >> 8);
            data[1] = (byte)startAddress;
            data[2] = (byte)(registers.Length >> 8);
            data[3] = (byte)registers.Length;
            // Two bytes per register, so 3 registers give a byte count of 6 and 11 data bytes in
            // all.
            data[4] = (byte)(registers.Length * 2);
            for (int i = 0; i < registers.Length; i++)
            {
                data[5 + i * 2] = (byte)(registers[i] >> 8);
                data[6 + i * 2] = (byte)registers[i];
            }
            Data = data;
        }

        public override int MinimumFrameSize => 7;

        public ushort StartAddress { get; private set; }

        public ushort[] Registers { get; private set; } = new ushort[0];

        /// <summary>
        /// The answer is slave address, function code, start and count, which is 6 bytes no matter
        /// how many values were written.
        /// </summary>
        public override int GetRtuResponseLength(byte[] head) => 6;

        protected override void InitializeUnique(byte[] frame)
        {
            StartAddress = ReadUInt16(frame, 2);
            int count = ReadUInt16(frame, 4);
            // Values start at frame offset 7, after the slave address, function code, start, count
            // and byte count. The byte count at offset 6 is not used.
            if (frame.Length < 7 + count * 2)
                throw new FormatException("Modbus write request shorter than its count");
            Registers = new ushort[count];
            for (int i = 0; i < count; i++)
                Registers[i] = ReadUInt16(frame, 7 + i * 2);
        }

        public override void ValidateResponse(IModbusMessage response)
        {
            base.ValidateResponse(response);
            // Only a response of this type is compared. The base check has already matched the
            // function code and, unless the request went to address 0, the slave address.
            if (response is WriteMultipleRegistersResponse written && (written.StartAddress != StartAddress || written.NumberOfPoints != Registers.Length))
                throw new System.IO.IOException("Modbus write response for other registers");
        }
    }
}
