namespace ObvaVex.Commissioning.DataModels
{
    /// <summary>The Modbus commands a device supports, which the Modbus manager picks from to read and write.</summary>
    public class ModbusCommandsInfo
    {
        /// <summary>Read coils and discrete inputs (1, 2).</summary>
        public bool ReadCoils { get; set; } = true;

        /// <summary>Read holding and input registers (3, 4).</summary>
        public bool ReadHoldingRegisters { get; set; } = true;

        /// <summary>Write single coil (5).</summary>
        public bool WriteSingleCoil { get; set; } = true;

        /// <summary>Write single register (6).</summary>
        public bool WriteSingleRegister { get; set; } = true;

        /// <summary>Write multiple coils (15).</summary>
        public bool WriteMultipleCoils { get; set; } = true;

        /// <summary>Write multiple registers (16).</summary>
        public bool WriteMultipleRegisters { get; set; } = true;
    }
}
