namespace ObvaVex.Modbus.Message
{
    /// <summary>A Modbus request or response: the slave address and the protocol data unit (function code and data).</summary>
    public interface IModbusMessage
    {
        /// <summary>The function code; an exception response has 0x80 set.</summary>
        byte FunctionCode { get; set; }

        /// <summary>The slave (unit) address.</summary>
        byte SlaveAddress { get; set; }

        /// <summary>The MBAP transaction id (Modbus TCP only).</summary>
        ushort TransactionId { get; set; }

        /// <summary>The slave address followed by the protocol data unit.</summary>
        byte[] MessageFrame { get; }

        /// <summary>The function code followed by the data.</summary>
        byte[] ProtocolDataUnit { get; }

        /// <summary>Reads the message from a frame (slave address, function code, data; no checksum).</summary>
        void Initialize(byte[] frame);
    }
}
