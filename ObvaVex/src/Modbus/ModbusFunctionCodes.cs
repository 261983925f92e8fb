namespace ObvaVex.Modbus
{
    /// <summary>The Modbus function codes the app sends.</summary>
    public static class ModbusFunctionCodes
    {
        public const byte ReadCoils = 1;
        public const byte ReadInputs = 2;
        public const byte ReadHoldingRegisters = 3;
        public const byte ReadInputRegisters = 4;
        public const byte WriteSingleCoil = 5;
        public const byte WriteSingleRegister = 6;
        public const byte WriteMultipleCoils = 15;
        public const byte WriteMultipleRegisters = 16;
        public const byte ReportSlaveId = 17;
        public const byte ReadFileRecord = 20;
        public const byte WriteFileRecord = 21;
        /// <summary>Non-standard: the device's date and time as text ("cmd69").</summary>
        public const byte ReadDeviceDateTime = 69;
        /// <summary>Set in the function code of an exception response.</summary>
        public const byte ExceptionOffset = 0x80;
    }
}
