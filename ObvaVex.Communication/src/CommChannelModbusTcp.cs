/*
 * Wraps a Modbus frame for TCP: Box takes the base class's frame, drops its trailing CRC and puts
 * a 6-byte header in front holding a transaction ID, a zero protocol field and a big-endian
 * length. UnBox reverses this and recomputes the CRC so the base class can still check it. It
 * accepts a reply only when the reply's transaction ID matches the one sent last.
 */
using ObvaVex.Components;
using ObvaVex.Utils;
using System;

namespace ObvaVex.Communication
{
    class CommChannelModbusTcp : CommChannelModbus
    {
        // https://en.wikipedia.org/wiki/Modbus#Modbus_TCP_frame_format_(primarily_used_on_Ethernet)

        ushort transactionID;

        const int TRANSACTION_ID_SIZE = 2;
        const int LENGTH_SIZE = 2;

        const int TRANSACTION_ID_OFFSET = 0;
        /// <summary>
        /// The length field follows the 2-byte transaction ID and the 2-byte protocol field, so it
        /// starts at byte 4; MBAP_SIZE likewise totals 2 + 2 + 2 = 6.
        /// </summary>
        const int LENGTH_OFFSET = TRANSACTION_ID_OFFSET + TRANSACTION_ID_SIZE + 2;

        const int MBAP_SIZE = TRANSACTION_ID_SIZE + 2 + LENGTH_SIZE;

        protected override ushort GetPayloadSize(byte[] data)
        {
            // The length field counts the Modbus header plus payload, so subtracting the header
            // size leaves the payload byte count.
            return (ushort)(BigEndianBytesConverter.ToUInt16(data, LENGTH_OFFSET) - MODBUS_HEADER_SIZE);
        }

        internal CommChannelModbusTcp(ICommChannel channel) : base(channel)
        {
            specs.HeaderSize = MBAP_SIZE + MODBUS_HEADER_SIZE;
            // There is no footer on TCP, because Box strips the CRC before sending.
            specs.FooterSize = 0;
        }

        protected override byte[] Box(byte sequenceId, FrameType frameType, byte[] payload)
        {
            var preFrame = base.Box(sequenceId, frameType, payload);
            byte[] frame = new byte[MBAP_SIZE + preFrame.Length - FOOTER_CRC_SIZE];

            // Transaction ID
            Buffer.BlockCopy(BitConverter.GetBytes(transactionID), 0, frame, TRANSACTION_ID_OFFSET, TRANSACTION_ID_SIZE);

            // Length (Modbus header size + Payload length)
            Buffer.BlockCopy(BigEndianBytesConverter.GetBytes((ushort)(preFrame.Length - FOOTER_CRC_SIZE)), 0, frame, LENGTH_OFFSET, LENGTH_SIZE);

            // Modbus info
            Buffer.BlockCopy(preFrame, 0, frame, MBAP_SIZE, preFrame.Length - FOOTER_CRC_SIZE);

            // Incremented after every frame; UnBox compares replies with transactionID - 1, which
            // still matches after the ushort wraps from 65535 to 0.
            transactionID++;
            
            return frame;
        }

        protected override byte[] UnBox(byte[] frame, out byte sequenceId, out FrameType frameType)
        {
            if (frame == null || frame.Length < MBAP_SIZE)
            {
                sequenceId = 0;
                frameType = FrameType.Busy;
                return null;
            }

            var tID = BitConverter.ToUInt16(frame, TRANSACTION_ID_OFFSET);

            int len = BigEndianBytesConverter.ToUInt16(frame, LENGTH_OFFSET);

            byte[] message;
            // A frame exactly header-sized whose length promises more bytes is a header read on
            // its own; it goes to the base class with no CRC rebuild.
            if ((specs.HeaderSize == frame.Length) && len > MODBUS_HEADER_SIZE)
            {
                // Receiving header. Copy only he modbus bytes
                byte[] retrievedFrame = frame.Slice(MBAP_SIZE); // Remove MBAP
                message = base.UnBox(retrievedFrame, out sequenceId, out frameType);

                if (tID != (ushort)(transactionID - 1)) return null;
                return message;
            }

            // A declared length larger than the bytes received cannot be copied, so the frame is
            // reported as Busy.
            if (len > frame.Length - MBAP_SIZE)
            {
                sequenceId = 0;
                frameType = FrameType.Busy;
                return null;
            }

            var preFrame = new byte[len + FOOTER_CRC_SIZE];

            // Copy Modbus bytes
            Buffer.BlockCopy(frame, MBAP_SIZE, preFrame, 0, len);

            // Recalc crc (modbus crc is not sent in tcp)
            Buffer.BlockCopy(BitConverter.GetBytes(CommUtils.Crc16Modbus.Crc16(preFrame.Length - FOOTER_CRC_SIZE, preFrame)), 0, preFrame, preFrame.Length - FOOTER_CRC_SIZE, FOOTER_CRC_SIZE);

            var res = base.UnBox(preFrame, out sequenceId, out frameType);

            if (tID != (ushort)(transactionID - 1)) return null;

            return res;
        }
    }
}
