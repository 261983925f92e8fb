using ObvaVex.Modbus.IO;

namespace ObvaVex.Modbus.Device
{
    /// <summary>A Modbus RTU master (serial line, BLE, or RTU tunnelled over TCP).</summary>
    public class ModbusSerialMaster : ModbusMaster
    {
        private ModbusSerialMaster(ModbusTransport transport)
            : base(transport)
        {
        }

        /// <summary>A master that frames its requests as RTU (with CRC) over <paramref name="streamResource"/>.</summary>
        public static ModbusSerialMaster CreateRtu(IStreamResource streamResource)
            => new ModbusSerialMaster(new ModbusRtuTransport(streamResource));
    }
}
