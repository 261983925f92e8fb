using System.IO;
using ObvaVex.Communication;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>The communication channel under a Modbus master failed (not connected, broken link, timeout).</summary>
    public class ModbusAdapterException : IOException
    {
        public ModbusAdapterException(Err error, string operation)
            : base($"Modbus channel {operation} failed: {error}")
        {
            Error = error;
        }

        /// <summary>The error the channel returned.</summary>
        public Err Error { get; }
    }
}
