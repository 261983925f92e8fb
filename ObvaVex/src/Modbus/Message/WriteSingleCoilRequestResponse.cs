namespace ObvaVex.Modbus.Message
{
    /// <summary>Write single coil (5): address and 0xFF00 (on) or 0x0000 (off); the slave echoes the request.</summary>
    public class WriteSingleCoilRequestResponse : WriteSingleRegisterRequestResponse
    {
        public WriteSingleCoilRequestResponse()
        {
        }

        public WriteSingleCoilRequestResponse(byte slaveAddress, ushort coilAddress, bool value)
            : base(slaveAddress, coilAddress, value ? (ushort)0xFF00 : (ushort)0)
        {
            FunctionCode = ModbusFunctionCodes.WriteSingleCoil;
        }

        /// <summary>The coil state.</summary>
        public bool Coil => Value == 0xFF00;
    }
}
