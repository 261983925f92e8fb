/*
 * Serializes a breakpoint request: the config's fields in a fixed order, followed by the condition
 * bytes.
 */
using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>A breakpoint to set: its <see cref="BreakPointConfig"/> and the bytes of its condition.</summary>
    public class BreakPointInfo
    {
        private readonly BreakPointConfig config;
        private readonly byte[] condition;

        public BreakPointInfo(BreakPointConfig config, byte[] condition = null)
        {
            this.config = config;
            // A null condition becomes empty, and ConditionLength is set from the bytes kept, so
            // the length field matches what GetBytes appends.
            this.condition = condition ?? new byte[0];
            this.config.ConditionLength = (ushort)this.condition.Length;
        }

        /// <summary>The request bytes, little-endian: the 22 bytes of the config in field order, then the condition.</summary>
        public byte[] GetBytes()
        {
            // Sized as the config size plus the condition: for example, 22 + 4 = 26 bytes for a
            // 4-byte condition.
            var result = new byte[BreakPointConfig.BreakPointConfigSize + condition.Length];
            int pos = 0;
            Put(result, ref pos, BitConverter.GetBytes(config.PouId));
            Put(result, ref pos, BitConverter.GetBytes(config.Offset));
            Put(result, ref pos, BitConverter.GetBytes(config.Condition));
            Put(result, ref pos, BitConverter.GetBytes(config.Hit));
            Put(result, ref pos, BitConverter.GetBytes(config.TaskId));
            Put(result, ref pos, BitConverter.GetBytes(config.InstanceId));
            Put(result, ref pos, BitConverter.GetBytes(config.ConditionLength));
            Put(result, ref pos, condition);
            return result;
        }

        /// <summary>
        /// Copies the bytes at pos and advances pos past them, so the call order in GetBytes alone
        /// fixes the layout.
        /// </summary>
        private static void Put(byte[] target, ref int pos, byte[] bytes)
        {
            Buffer.BlockCopy(bytes, 0, target, pos, bytes.Length);
            pos += bytes.Length;
        }
    }
}
