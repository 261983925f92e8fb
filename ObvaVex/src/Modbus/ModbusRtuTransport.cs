/*
 * Frames requests as RTU by appending a CRC to the slave address and PDU. When reading, it works
 * out the answer's length from its first three bytes and the request, then checks the CRC and
 * strips it. Answers whose function code has 0x80 set are read as three-byte exception frames.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Modbus.IO;
using ObvaVex.Modbus.Message;
using ObvaVex.Utils;

namespace ObvaVex.Modbus
{
    /// <summary>Modbus RTU framing: slave address, PDU, CRC-16/MODBUS little-endian.</summary>
    public class ModbusRtuTransport : ModbusTransport
    {
        private static readonly Crc16 crc16 = new Crc16();

        public ModbusRtuTransport(IStreamResource streamResource)
            : base(streamResource)
        {
        }

        /// <summary>The frame with its CRC appended.</summary>
        public static byte[] BuildFrame(byte[] frame) => frame.Concat(crc16.ComputeChecksumBytes(frame, 0xFFFF)).ToArray();

        protected override void Write(IModbusMessage message)
        {
            // Bytes left over from an earlier exchange would otherwise be read as the head of this
            // answer.
            StreamResource.DiscardInBuffer();
            byte[] frame = BuildFrame(message.MessageFrame);
            StreamResource.Write(frame, 0, frame.Length);
        }

        protected override byte[] ReadResponse(IModbusMessage request)
        {
            byte[] head = ReadExactly(3);
            // An exception answer is slave address, function code with 0x80 set, and one exception
            // code, 3 bytes in all. A request that is not a ModbusMessage falls back to the read
            // layout.
            int length = (head[1] & ModbusFunctionCodes.ExceptionOffset) != 0 ? 3
                : request is ModbusMessage message ? message.GetRtuResponseLength(head) : 3 + head[2];

            // This reads the rest of the body plus two CRC bytes. For a read of 2 registers, the
            // head ends in byte count 4, so length is 7 and 6 more bytes are read.
            byte[] frame = head.Concat(ReadExactly(length - 3 + 2)).ToArray();
            byte[] body = frame.Take(length).ToArray();
            ushort crc = crc16.ComputeChecksum(body, 0xFFFF);
            // The received CRC is compared low byte first.
            if (frame[length] != (byte)crc || frame[length + 1] != (byte)(crc >> 8))
                throw new IOException("Modbus RTU answer with a wrong CRC");

            return body;
        }
    }
}
