using System;
using System.Linq;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>Answer to report slave id (17): byte count, then the device identity (<see cref="ModbusReportSlaveData"/>).</summary>
    public class ModbusReportSlaveResponse : ModbusMessage
    {
        public override int MinimumFrameSize => 3;

        /// <summary>Number of data bytes.</summary>
        public byte ByteCount { get; private set; }

        /// <summary>The device identity read from the data (null when it is shorter than the basic block).</summary>
        public ModbusReportSlaveData Data { get; private set; }

        protected override void InitializeUnique(byte[] frame)
        {
            ByteCount = frame[2];
            if (frame.Length < 3 + ByteCount)
                throw new FormatException("Report slave id answer shorter than its byte count");
            Data = ModbusReportSlaveData.Parse(frame.Skip(3).Take(ByteCount).ToArray());
        }
    }
}
