/*
 * Uses the register read request's four data bytes, start and count high byte first, for coil and
 * input reads. It adds a check that a bit answer carries one byte per eight points asked, rounded
 * up.
 */
namespace ObvaVex.Modbus.Message
{
    /// <summary>Read coils (1) or discrete inputs (2): start address and count.</summary>
    public class ReadCoilsInputsRequest : ReadHoldingRegistersRequest
    {
        public ReadCoilsInputsRequest()
        {
        }

        public ReadCoilsInputsRequest(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            : base(functionCode, slaveAddress, startAddress, numberOfPoints)
        {
        }

        public override void ValidateResponse(IModbusMessage response)
        {
            base.ValidateResponse(response);
            // (NumberOfPoints + 7) / 8 rounds up, so 10 points need 2 bytes and 17 need 3. The
            // base class's register-count check does not match here, because a bit answer is not a
            // register response.
            if (response is ReadCoilsInputsResponse bits && bits.ByteCount != (NumberOfPoints + 7) / 8)
                throw new System.IO.IOException($"Modbus response with {bits.ByteCount} bytes of bits, {(NumberOfPoints + 7) / 8} expected");
        }
    }
}
