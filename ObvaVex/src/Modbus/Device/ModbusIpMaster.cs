using ObvaVex.Modbus.IO;

namespace ObvaVex.Modbus.Device
{
    /// <summary>A Modbus TCP master.</summary>
    public class ModbusIpMaster : ModbusMaster
    {
        private ModbusIpMaster(ModbusTransport transport)
            : base(transport)
        {
        }

        /// <summary>A master that frames its requests with the MBAP header over <paramref name="streamResource"/>.</summary>
        public static ModbusIpMaster CreateIp(IStreamResource streamResource)
            => new ModbusIpMaster(new ModbusIpTransport(streamResource));
    }
}
