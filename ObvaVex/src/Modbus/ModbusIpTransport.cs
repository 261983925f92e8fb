/*
 * Frames requests for Modbus TCP. Each write gets a new nonzero transaction id and an MBAP header
 * in front of the unit id and PDU. Reading takes the six-byte header, checks it, and returns the
 * unit id, function code and data that follow, the same layout as an RTU body without its CRC.
 * Answers that carry a slightly earlier transaction id are dropped, and the read continues with
 * the next answer.
 */
using System;
using System.IO;
using System.Linq;
using ObvaVex.Modbus.IO;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus
{
    /// <summary>Modbus TCP framing: the MBAP header (transaction id, protocol 0, length, unit id) before the PDU.</summary>
    public class ModbusIpTransport : ModbusTransport
    {
        /// <summary>
        /// The last transaction id sent, shared by every request on this transport.
        /// </summary>
        private ushort transactionId;

        public ModbusIpTransport(IStreamResource streamResource)
            : base(streamResource)
        {
        }

        /// <summary>The MBAP frame of <paramref name="message"/>.</summary>
        public static byte[] BuildFrame(IModbusMessage message)
        {
            byte[] pdu = message.ProtocolDataUnit;
            // The MBAP length counts the unit id plus the PDU, so a 5-byte PDU gives a length of
            // 6.
            int length = pdu.Length + 1;
            return new byte[] { (byte)(message.TransactionId >> 8), (byte)message.TransactionId, 0, 0, (byte)(length >> 8), (byte)length, message.SlaveAddress }
                .Concat(pdu).ToArray();
        }

        protected override void Write(IModbusMessage message)
        {
            // UnicastMessage calls Write on every attempt, so a retry goes out under a new id.
            // Zero is skipped on wrap, so after 65535 comes 1.
            message.TransactionId = ++transactionId == 0 ? ++transactionId : transactionId;
            byte[] frame = BuildFrame(message);
            StreamResource.Write(frame, 0, frame.Length);
        }

        protected override byte[] ReadResponse(IModbusMessage request)
        {
            while (true)
            {
                byte[] header = ReadExactly(6);
                int length = header[4] << 8 | header[5];
                // The protocol id must be 0. A length of at least 2 covers the unit id and
                // function code.
                if (header[2] != 0 || header[3] != 0 || length < 2 || length > 254)
                    throw new IOException("Modbus TCP answer with a wrong header");

                byte[] frame = ReadExactly(length);
                ushort id = (ushort)(header[0] << 8 | header[1]);
                // An id that trails the request's by at most 16, counted modulo 65536, is dropped
                // and the next answer is read. For example, request 1 skips an answer with id
                // 65535, but an answer with id 5 against request 3 throws.
                if (id == request.TransactionId)
                    return frame;
                // an answer to an earlier request that timed out: skip it
                if ((ushort)(request.TransactionId - id) > 16)
                    throw new IOException($"Modbus TCP answer to transaction {id}, {request.TransactionId} expected");
            }
        }
    }
}
