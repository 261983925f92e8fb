using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// Where the memory segments of a device's application start (reply of GetMemoryInfo, 36 bytes, little-endian):
    /// eight section addresses u32, indexed like SegmentKind (global, constant, input, output, memory, retain, then two
    /// not read), then the section count u16 and the section index u16. An empty reply gives zero addresses.
    /// </summary>
    public class MemoryInfo
    {
        public MemoryInfo(byte[] data)
        {
            GlobalAddress = ReadAddress(data, 0);
            ConstantAddress = ReadAddress(data, 1);
            InputAddress = ReadAddress(data, 2);
            OutputAddress = ReadAddress(data, 3);
            MemoryAddress = ReadAddress(data, 4);
            RetainAddress = ReadAddress(data, 5);
        }

        public uint GlobalAddress { get; }

        public uint ConstantAddress { get; }

        public uint InputAddress { get; }

        public uint OutputAddress { get; }

        public uint MemoryAddress { get; }

        public uint RetainAddress { get; }

        private static uint ReadAddress(byte[] data, int index)
        {
            int offset = index * sizeof(uint);
            return data.Length >= offset + sizeof(uint) ? BitConverter.ToUInt32(data, offset) : 0;
        }
    }
}
