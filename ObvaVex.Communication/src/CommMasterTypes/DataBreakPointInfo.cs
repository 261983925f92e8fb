using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The watched memory of a data breakpoint: its <see cref="DataBreakPointConfig"/>.</summary>
    public class DataBreakPointInfo
    {
        private readonly DataBreakPointConfig config;

        public DataBreakPointInfo(DataBreakPointConfig config)
        {
            this.config = config;
        }

        /// <summary>The request bytes, little-endian: address u32, length u16, mask u8.</summary>
        public byte[] GetBytes()
        {
            var result = new byte[DataBreakPointConfig.DataBreakPointConfigSize];
            Buffer.BlockCopy(BitConverter.GetBytes(config.Address), 0, result, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(config.Length), 0, result, 4, 2);
            result[6] = config.Mask;
            return result;
        }
    }
}
