using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>Answer to read file record (20): data length, then sub-responses (length, reference type 6, record data).</summary>
    public class ModbusReadFileResponse : ModbusMessage
    {
        public override int MinimumFrameSize => 3;

        /// <summary>Number of bytes after the data length.</summary>
        public byte ResponseDataLength { get; private set; }

        /// <summary>The record data of each sub-response.</summary>
        public IReadOnlyList<byte[]> SubResponsesData { get; private set; } = new byte[0][];

        /// <summary>The record data of the first sub-response (null when there is none).</summary>
        public byte[] FirstSubResponseData => SubResponsesData.FirstOrDefault();

        protected override void InitializeUnique(byte[] frame)
        {
            ResponseDataLength = frame[2];
            if (frame.Length < 3 + ResponseDataLength)
                throw new FormatException("File record answer shorter than its data length");

            var subResponses = new List<byte[]>();
            int offset = 3;
            while (offset < 3 + ResponseDataLength)
            {
                int length = frame[offset];
                if (length < 1 || offset + 1 + length > 3 + ResponseDataLength || frame[offset + 1] != ModbusReadFileRequest.ReferenceType)
                    throw new FormatException("Malformed file record sub-response");
                subResponses.Add(frame.Skip(offset + 2).Take(length - 1).ToArray());
                offset += 1 + length;
            }
            SubResponsesData = subResponses;
        }
    }
}
