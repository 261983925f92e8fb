namespace ObvaVex.Modbus.Message
{
    /// <summary>An exception response: the request's function code with 0x80 set and one exception code.</summary>
    public class SlaveExceptionResponse : ModbusMessage
    {
        public override int MinimumFrameSize => 3;

        /// <summary>The exception code.</summary>
        public byte SlaveExceptionCode { get; private set; }

        protected override void InitializeUnique(byte[] frame)
        {
            SlaveExceptionCode = frame[2];
        }
    }
}
