/*
 * Holds a register read request, with start address and count high byte first in four data bytes,
 * whether built to send or parsed from a received frame. ValidateResponse adds one check to the
 * base function and slave checks: a register answer must hold exactly as many registers as were
 * asked.
 */
namespace ObvaVex.Modbus.Message
{
    /// <summary>Read holding registers (3) or input registers (4): start address and count.</summary>
    public class ReadHoldingRegistersRequest : ModbusMessage
    {
        public ReadHoldingRegistersRequest()
        {
        }

        public ReadHoldingRegistersRequest(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            : base(slaveAddress, functionCode)
        {
            StartAddress = startAddress;
            NumberOfPoints = numberOfPoints;
            // High byte first: start 0x0102 with count 10 gives the data bytes 01 02 00 0A.
            Data = new[] { (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints };
        }

        /// <summary>
        /// Slave address, function code and the four data bytes make 6.
        /// </summary>
        public override int MinimumFrameSize => 6;

        public ushort StartAddress { get; private set; }

        public ushort NumberOfPoints { get; private set; }

        protected override void InitializeUnique(byte[] frame)
        {
            // Offsets count from the slave address at 0, so the data begins at offset 2.
            StartAddress = ReadUInt16(frame, 2);
            NumberOfPoints = ReadUInt16(frame, 4);
        }

        public override void ValidateResponse(IModbusMessage response)
        {
            base.ValidateResponse(response);
            if (response is ReadHoldingRegistersResponse registers && registers.Registers.Length != NumberOfPoints)
                throw new System.IO.IOException($"Modbus response with {registers.Registers.Length} registers, {NumberOfPoints} asked");
        }
    }
}
