using System;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus
{
    /// <summary>A write request that a transport has sent and that the slave has acknowledged.</summary>
    public class ModbusWriteEventArgs : EventArgs
    {
        public ModbusWriteEventArgs(IModbusMessage message)
        {
            Message = message;
        }

        /// <summary>The write request.</summary>
        public IModbusMessage Message { get; }
    }
}
