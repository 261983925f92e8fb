using ObvaVex.Modbus;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>Read the device date and time (non-standard function 69): no data.</summary>
    public class ModbusDateTimeRequest : ModbusMessage
    {
        public ModbusDateTimeRequest()
            : this(1)
        {
        }

        public ModbusDateTimeRequest(byte slaveAddress)
            : base(slaveAddress, ModbusFunctionCodes.ReadDeviceDateTime)
        {
        }
    }
}
