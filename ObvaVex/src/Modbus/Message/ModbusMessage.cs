using System;
using System.IO;
using System.Linq;

namespace ObvaVex.Modbus.Message
{
    /// <summary>
    /// Base of the Modbus messages: a request builds its data in the constructor, a response reads it in <see cref="Initialize"/>.
    /// </summary>
    public abstract class ModbusMessage : IModbusMessage
    {
        private byte[] data = new byte[0];

        protected ModbusMessage()
        {
        }

        protected ModbusMessage(byte slaveAddress, byte functionCode)
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
        }

        public byte FunctionCode { get; set; }

        public byte SlaveAddress { get; set; }

        public ushort TransactionId { get; set; }

        /// <summary>The bytes after the function code.</summary>
        public byte[] Data
        {
            get => data;
            protected set => data = value ?? new byte[0];
        }

        public byte[] ProtocolDataUnit => new[] { FunctionCode }.Concat(Data).ToArray();

        public byte[] MessageFrame => new[] { SlaveAddress }.Concat(ProtocolDataUnit).ToArray();

        /// <summary>The smallest frame (slave address included) that <see cref="Initialize"/> accepts.</summary>
        public virtual int MinimumFrameSize => 2;

        public void Initialize(byte[] frame)
        {
            if (frame == null || frame.Length < MinimumFrameSize)
                throw new FormatException($"Modbus frame of {frame?.Length ?? 0} bytes, at least {MinimumFrameSize} expected");

            SlaveAddress = frame[0];
            FunctionCode = frame[1];
            Data = frame.Skip(2).ToArray();
            InitializeUnique(frame);
        }

        /// <summary>Reads the fields of a concrete message from <paramref name="frame"/>; throws <see cref="FormatException"/> when it does not fit.</summary>
        protected virtual void InitializeUnique(byte[] frame)
        {
        }

        /// <summary>
        /// The length (slave address to the last data byte, no CRC) of the RTU response to this request, given its first three
        /// bytes. By default the third byte counts the data bytes that follow, as in reads.
        /// </summary>
        public virtual int GetRtuResponseLength(byte[] head) => 3 + head[2];

        /// <summary>Throws when <paramref name="response"/> does not answer this request.</summary>
        public virtual void ValidateResponse(IModbusMessage response)
        {
            if (response.FunctionCode != FunctionCode)
                throw new IOException($"Modbus response function 0x{response.FunctionCode:X2} to request 0x{FunctionCode:X2}");
            if (SlaveAddress != 0 && response.SlaveAddress != SlaveAddress)
                throw new IOException($"Modbus response from slave {response.SlaveAddress} to a request to {SlaveAddress}");
        }

        /// <summary>Big-endian 16-bit value at <paramref name="index"/>.</summary>
        protected static ushort ReadUInt16(byte[] buffer, int index) => (ushort)(buffer[index] << 8 | buffer[index + 1]);

        /// <summary>Big-endian bytes of <paramref name="value"/>.</summary>
        protected static byte[] GetBytes(ushort value) => new[] { (byte)(value >> 8), (byte)value };
    }
}
