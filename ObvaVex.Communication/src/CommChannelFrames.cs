/*
 * Frames payloads for the second-level channel layer. Each frame is a 4-byte header (sequence id,
 * frame type, 16-bit payload length) followed by the payload, with no footer. Box builds that
 * layout and UnBox parses it back, returning null for truncated input. ReceiveFrame turns a frame
 * without a payload into an invalid-response error. The constructor records the same layout in
 * specs and leaves buffer sizes at zero until negotiation.
 */
using System;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Generic frame defintion based on a two bytes length at the payload start
    /// </summary>
    class CommChannelFrames : CommChannel2ndLevelBase
    {
        public CommChannelFrames(ICommChannel channel)
        {
            //2018-04-01:: parametrize message length header size according to data stream origin
            messageLengthSize = MSG_LEN_SIZE;
            
            this.channel = channel;
            // zero indicates "not negotiated"
            ReceiveBufferSize = 0;
            SendBufferSize = 0;
            // frame parser state
            receiveMsgBuffer = new byte[0];
            specs = new Specs
            {
                DefaultRetries = RETRIES,
                HeaderSize = HEADER_SIZE,
                PayloadSizeOffset = HEADER_SIZE_OFFSET,
                PayloadSizeSize = HEADER_SIZE_SIZE,
                FooterSize = FOOTER_SIZE
            };
            configured = false;
        }

        /// <summary>
        /// On a little-endian host, sequence id 5, a type byte t and a 3-byte payload give 05 t 03
        /// 00 followed by the payload. Only the low byte of each short and the low 16 bits of the
        /// length are copied, so the length field covers 0–65535.
        /// </summary>
        protected override byte[] Box(byte sequenceId, FrameType frameType, byte[] payload)
        {
            var frame = new byte[HEADER_SIZE + payload.Length];

            var bytes = BitConverter.GetBytes((short)sequenceId);
            int dst = 0;
            Buffer.BlockCopy(bytes, 0, frame, dst, HEADER_SEQUENCEID_SIZE);
            dst += HEADER_SEQUENCEID_SIZE;

            var bytes2 = BitConverter.GetBytes((short)(byte)frameType);
            Buffer.BlockCopy(bytes2, 0, frame, dst, HEADER_TYPE_SIZE);
            dst += HEADER_TYPE_SIZE;
            
            var bytes3 = BitConverter.GetBytes(payload.Length);
            Buffer.BlockCopy(bytes3, 0, frame, dst, HEADER_SIZE_SIZE);
            dst += HEADER_SIZE_SIZE;

            Buffer.BlockCopy(payload, 0, frame, dst, payload.Length);

            return frame;
        }

        /// <summary>
        /// Returns null when the frame is shorter than the header, or shorter than the header plus
        /// the declared length. Bytes beyond the declared payload are ignored. On early failure the
        /// outs stay at 0 and Busy.
        /// </summary>
        protected override byte[] UnBox(byte[] frame, out byte sequenceId, out FrameType frameType)
        {
            sequenceId = 0;
            frameType = FrameType.Busy;

            if (frame.Length < HEADER_SIZE)
                return null;
            
            int src = 0;
            sequenceId = frame[src];
            src += HEADER_SEQUENCEID_SIZE;
            frameType = (FrameType)frame[src];
            src += HEADER_TYPE_SIZE;
            var payloadLength = BitConverter.ToUInt16(frame, src);
            src += HEADER_SIZE_SIZE;
            if (payloadLength == 0 && src == frame.Length)
                return new byte[0];

            if (frame.Length - src < payloadLength)
                return null;

            byte[] payload = new byte[payloadLength];
            Buffer.BlockCopy(frame, src, payload, 0, payloadLength);

            return payload;
        }

        /// <summary>
        /// Errors from the base pass through unchanged.
        /// </summary>
        protected override Err ReceiveFrame(out FrameInfo frameInfo)
        {
            Err err;

            if ((err = base.ReceiveFrame(out frameInfo)) != Err.Ok)
                return err;

            if (frameInfo.Payload == null)
            {
                // A missing payload becomes Layer2ndLevel_InvalidResponse, carrying the reported
                // payload size.
                return CommErr.SetErr(Err.Layer2ndLevel_InvalidResponse, frameInfo.PayloadSize);
            }

            return err;
        }

        private const int HEADER_SEQUENCEID_SIZE = 1;
        private const int HEADER_TYPE_SIZE = 1;
        private const int HEADER_SIZE_SIZE = 2;

        private const int HEADER_TYPE_OFFSET = 1;
        private const int HEADER_SIZE_OFFSET = 2;

        protected const int HEADER_SIZE = 4;
        private const int FOOTER_SIZE = 0;

        private const int MSG_LEN_SIZE = 4;

        private const int RETRIES = 0;
    }
}
