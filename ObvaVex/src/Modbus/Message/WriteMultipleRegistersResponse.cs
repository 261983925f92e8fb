/*
 * Holds the acknowledgement of a multiple write, with start address and count high byte first.
 * When built, it uses function 16. When read from a frame, it takes the frame's function code, so
 * it also carries the answer to a coil write (15).
 */
namespace ObvaVex.Modbus.Message
{
    /// <summary>Answer to a multiple write (15 or 16): start address and count.</summary>
    public class WriteMultipleRegistersResponse : ModbusMessage
    {
        public WriteMultipleRegistersResponse()
        {
        }

        public WriteMultipleRegistersResponse(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            : base(slaveAddress, ModbusFunctionCodes.WriteMultipleRegisters)
        {
            StartAddress = startAddress;
            NumberOfPoints = numberOfPoints;
            Data = new[] { (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints };
        }

        public override int MinimumFrameSize => 6;

        public ushort StartAddress { get; private set; }

        public ushort NumberOfPoints { get; private set; }

        protected override void InitializeUnique(byte[] frame)
        {
            StartAddress = ReadUInt16(frame, 2);
            // Only the four bytes after the function code are read; a MinimumFrameSize of 6
            // ensures they are present.
            NumberOfPoints = ReadUInt16(frame, 4);
        }
    }
}
