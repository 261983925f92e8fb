/*
 * Declares Modbus-related enums for checksum kinds, read or write commands, exception codes,
 * register kinds, polling priorities and operation outcomes.
 */
namespace ObvaVex.Commissioning.Mobile.Modbus
{
    public enum CRCAreaType
    {
        Checksum8,
        Checksum16,
        Checksum32,
        CRC16Modbus,
        CRC16CCITT,
        CRC16DNP,
        CRC32
    }

    public enum ModbusCommandType
    {
        Read,
        Write
    }

    /// <summary>
    /// The explicit values are the standard Modbus exception codes a slave returns; 0x0A and 0x0B
    /// are the gateway codes.
    /// </summary>
    public enum ModbusException
    {
        IllegalFunction = 0x01,
        IllegalDataAddress = 0x02,
        IllegalDataValue = 0x03,
        SlaveDeviceFailure = 0x04,
        Acknowledge = 0x05,
        SlaveDeviceBusy = 0x06,
        NegativeAcknowledge = 0x07,
        MemoryParityError = 0x08,
        GatewayPathUnavailable = 0x0A,
        GatewayTargetDeviceFailedtoRespond = 0x0B,
    }

    public enum ModbusKind
    {
        CoilStatus,
        InputStatus,
        HoldingRegister,
        InputRegister
    }

    /// <summary>
    /// RealTime takes 0 implicitly, so ordering by value gives RealTime 0, High 2, Default 30, Low
    /// 90.
    /// </summary>
    public enum ModbusParameterPriority
    {
        RealTime,
        High = 2,
        Default = 30,
        Low = 90
    }

    public enum OperationResponse
    {
        Ok,
        Error,
        Timeout,
        Custom,
        Warning
    }
}
