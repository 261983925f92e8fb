using System;

namespace ObvaVex.Modbus
{
    /// <summary>A slave answered with a Modbus exception response.</summary>
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte exceptionCode)
            : base($"Modbus slave {slaveAddress} answered function 0x{functionCode:X2} with exception {exceptionCode}")
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            SlaveExceptionCode = exceptionCode;
        }

        /// <summary>The slave that answered.</summary>
        public byte SlaveAddress { get; }

        /// <summary>The function code of the answer (the request's, with 0x80 set).</summary>
        public byte FunctionCode { get; }

        /// <summary>The exception code (1 illegal function, 2 illegal data address, 3 illegal data value, 4 slave failure ...).</summary>
        public byte SlaveExceptionCode { get; }
    }
}
