using System;
using System.Linq;

namespace ObvaVex.Modbus.Message
{
    /// <summary>Answer to a coil or input read: byte count, then the bits, the first in the lowest bit of the first byte.</summary>
    public class ReadCoilsInputsResponse : ModbusMessage
    {
        public override int MinimumFrameSize => 3;

        public byte ByteCount => Data.Length > 0 ? Data[0] : (byte)0;

        /// <summary>All the bits sent (a multiple of 8; the ones past the count asked are padding).</summary>
        public bool[] Bits { get; private set; } = new bool[0];

        protected override void InitializeUnique(byte[] frame)
        {
            int count = frame[2];
            if (frame.Length < 3 + count)
                throw new FormatException("Modbus bit response shorter than its byte count");
            Bits = Enumerable.Range(0, count * 8).Select(i => (frame[3 + i / 8] & (1 << (i % 8))) != 0).ToArray();
        }
    }
}
