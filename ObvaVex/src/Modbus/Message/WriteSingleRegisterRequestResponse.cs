/*
 * One class serves as both the single-register write request and its answer, because the slave
 * echoes the request back. The address and value are held high byte first in four data bytes.
 */
namespace ObvaVex.Modbus.Message
{
    /// <summary>Write single register (6): address and value; the slave echoes the request.</summary>
    public class WriteSingleRegisterRequestResponse : ModbusMessage
    {
        public WriteSingleRegisterRequestResponse()
        {
        }

        public WriteSingleRegisterRequestResponse(byte slaveAddress, ushort startAddress, ushort value)
            : base(slaveAddress, ModbusFunctionCodes.WriteSingleRegister)
        {
            StartAddress = startAddress;
            Value = value;
            Data = new[] { (byte)(startAddress >> 8), (byte)startAddress, (byte)(value >> 8), (byte)value };
        }

        public override int MinimumFrameSize => 6;

        public ushort StartAddress { get; private set; }

        public ushort Value { get; private set; }

        /// <summary>
        /// The echo is slave address, function code and four data bytes, 6 in all, with no byte
        /// count to read.
        /// </summary>
        public override int GetRtuResponseLength(byte[] head) => 6;

        protected override void InitializeUnique(byte[] frame)
        {
            StartAddress = ReadUInt16(frame, 2);
            Value = ReadUInt16(frame, 4);
        }
    }
}
