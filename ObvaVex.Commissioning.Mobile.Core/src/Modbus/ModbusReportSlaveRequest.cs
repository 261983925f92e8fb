/*
 * Builds a report slave id request, which sets no data beyond address and function; the
 * parameterless constructor addresses node 1.
 */
using ObvaVex.Modbus;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>Report slave id (17): no data.</summary>
    public class ModbusReportSlaveRequest : ModbusMessage
    {
        public ModbusReportSlaveRequest()
            : this(1)
        {
        }

        public ModbusReportSlaveRequest(byte slaveAddress)
            : base(slaveAddress, ModbusFunctionCodes.ReportSlaveId)
        {
        }
    }
}
