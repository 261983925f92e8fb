/*
 * Holds the identifiers and checksums of a compiled application as a fixed 64-byte record: three
 * 16-byte GUIDs (project, generation, compilation) followed by four unsigned 32-bit values. The
 * byte constructor and GetBytes use the same order.
 */
using System;
using System.Collections.Generic;

namespace ObvaVex.Targeting
{
    public class BinaryAppInfo
    {
        private const int GuidSize = 16;

        public Guid ProjectId;

        public Guid GenerationId;

        public Guid CompilationId;

        public uint BinaryCrc;

        public uint SourcesCrc;

        public uint Reserved1;

        public uint Reserved2;

        public BinaryAppInfo()
        {
        }

        public BinaryAppInfo(byte[] data)
        {
            int pos = 0;
            // One buffer serves all three GUIDs, because each Guid is built from the buffer's
            // bytes before the buffer is overwritten.
            var guidBuffer = new byte[GuidSize];

            Buffer.BlockCopy(data, pos, guidBuffer, 0, GuidSize);
            ProjectId = new Guid(guidBuffer);
            pos += GuidSize;

            Buffer.BlockCopy(data, pos, guidBuffer, 0, GuidSize);
            GenerationId = new Guid(guidBuffer);
            pos += GuidSize;

            Buffer.BlockCopy(data, pos, guidBuffer, 0, GuidSize);
            CompilationId = new Guid(guidBuffer);
            pos += GuidSize;

            // The offset here is 48, just past the three GUIDs; the four integers end at 64.
            BinaryCrc = BitConverter.ToUInt32(data, pos);
            pos += 4;
            SourcesCrc = BitConverter.ToUInt32(data, pos);
            pos += 4;
            Reserved1 = BitConverter.ToUInt32(data, pos);
            pos += 4;
            Reserved2 = BitConverter.ToUInt32(data, pos);
            pos += 4;
        }

        public byte[] GetBytes()
        {
            var data = new List<byte>();
            data.AddRange(ProjectId.ToByteArray());
            data.AddRange(GenerationId.ToByteArray());
            data.AddRange(CompilationId.ToByteArray());
            data.AddRange(BitConverter.GetBytes(BinaryCrc));
            data.AddRange(BitConverter.GetBytes(SourcesCrc));
            data.AddRange(BitConverter.GetBytes(Reserved1));
            data.AddRange(BitConverter.GetBytes(Reserved2));
            return data.ToArray();
        }
    }
}
