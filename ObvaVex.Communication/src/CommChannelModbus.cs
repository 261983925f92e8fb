/*
 * Wraps the payloads of a second-level channel in Modbus-style frames and checks the frames that
 * come back. Box lays out the node, function ID, sequence ID, frame type, payload length, payload
 * and a Modbus CRC-16 over everything before it. UnBox reads the same layout back, verifies the
 * CRC, and leaves the node and function ID in fields that ReceiveFrame then compares with the
 * expected ones. GetConfig resizes both buffers to the frame size the device reports, capped at
 * 256.
 */
using ObvaVex.Components;
using ObvaVex.Utils;
using System;
using System.Linq;

namespace ObvaVex.Communication
{
    #region Modbus
    /// <summary>Implements a Modbus layer used by <see cref="CommEntity"/></summary>
    class CommChannelModbus : CommChannel2ndLevelBase
    {
        const int HEADER_NODE_SIZE = 1;
        const int HEADER_FUNC_SIZE = 1;
        const int HEADER_SEQUENCEID_SIZE = 1;
        const int HEADER_FRAME_SIZE = 1;
        const int HEADER_SIZE_SIZE = 1;
        /// <summary>
        /// Offset 4: the length byte follows the node, function, sequence ID and frame type bytes,
        /// and the whole header is 5 bytes.
        /// </summary>
        const int HEADER_SIZE_OFFSET = HEADER_NODE_SIZE + HEADER_FUNC_SIZE + HEADER_SEQUENCEID_SIZE + HEADER_FRAME_SIZE;
        protected const int MODBUS_HEADER_SIZE = HEADER_NODE_SIZE + HEADER_FUNC_SIZE + HEADER_SEQUENCEID_SIZE + HEADER_FRAME_SIZE + HEADER_SIZE_SIZE;
        protected const int FOOTER_CRC_SIZE = 2;
        const int FOOTER_SIZE = FOOTER_CRC_SIZE;

        const int MSG_LEN_SIZE = 4;
        const int DEFAULT_RETRIES = 3;
        const int MODBUS_MAX_FRAME_SIZE = 256;

        /// <summary>
        /// Written as the function byte of every frame; a reply with any other function byte fails
        /// with LayerModbus_FuncIdNotMatch.
        /// </summary>
        const byte MODBUS_BASE_FUNC_ID = 100;
        internal const byte MODBUS_DEFAULT_TARGET_NODE = 248;

        /// <summary>
        /// Zero until SetTargetNode is called; used for sending and for checking replies unless
        /// overrideAddress is zero or more.
        /// </summary>
        byte targetNode;
        /// <summary>
        /// Set by UnBox and read by the ReceiveFrame that follows, so both must run on this
        /// instance in that order.
        /// </summary>
        byte unboxedNode;
        byte unboxedFuncID;

        internal CommChannelModbus(ICommChannel channel) : base()
        {
            messageLengthSize = MSG_LEN_SIZE;
            this.channel = channel;

            ReceiveBufferSize = MODBUS_MAX_FRAME_SIZE;
            SendBufferSize = MODBUS_MAX_FRAME_SIZE;

            receiveMsgBuffer = new byte[MODBUS_MAX_FRAME_SIZE];

            // Tells the base class where the length byte of a frame sits (offset 4, one byte) and
            // how many header and footer bytes surround the payload.
            specs = new Specs
            {
                DefaultRetries = DEFAULT_RETRIES,
                HeaderSize = MODBUS_HEADER_SIZE,
                PayloadSizeOffset = HEADER_SIZE_OFFSET,
                PayloadSizeSize = HEADER_SIZE_SIZE,
                FooterSize = FOOTER_SIZE,
            };

            configured = false;
        }

        /// <summary>
        /// Sets the destination node for messages.
        /// </summary>
        public Err SetTargetNode(byte node)
        {
            targetNode = node;
            return Err.Ok;
        }

        protected override byte[] Box(byte sequenceId, FrameType frameType, byte[] payload)
        {
            byte targetNode = overrideAddress >= 0 ? (byte)overrideAddress : this.targetNode;

            byte[] frame = new byte[MODBUS_HEADER_SIZE + payload.Length + FOOTER_CRC_SIZE];

            int offset = 0;

            // Destino
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)targetNode), 0, frame, offset, HEADER_NODE_SIZE);
            offset += HEADER_NODE_SIZE;

            // FunctionID
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)MODBUS_BASE_FUNC_ID), 0, frame, offset, HEADER_FUNC_SIZE);
            offset += HEADER_FUNC_SIZE;

            // Sequence ID
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)sequenceId), 0, frame, offset, HEADER_SEQUENCEID_SIZE);
            offset += HEADER_SEQUENCEID_SIZE;

            // Frame type
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)(byte)frameType), 0, frame, offset, HEADER_FRAME_SIZE);
            offset += HEADER_FRAME_SIZE;

            // Frame size
            Buffer.BlockCopy(BitConverter.GetBytes((Int16)payload.Length), 0, frame, offset, HEADER_SIZE_SIZE);
            offset += HEADER_SIZE_SIZE;

            // Payload
            Buffer.BlockCopy(payload, 0, frame, offset, payload.Length);
            offset += payload.Length;

            // Checksum
            Buffer.BlockCopy(BitConverter.GetBytes(CommUtils.Crc16Modbus.Crc16(offset, frame)), 0, frame, offset, 2);

            return frame;
        }

        protected override byte[] UnBox(byte[] frame, out byte sequenceId, out FrameType frameType)
        {
            // Reset first, so a frame rejected below reports node 0, function 0, sequence 0 and
            // frame type Busy.
            unboxedNode = 0;
            unboxedFuncID = 0;
            sequenceId = 0;
            frameType = FrameType.Busy;

            if (frame.Length < MODBUS_HEADER_SIZE) return null;

            int crcOffset = 0;

            // Destino
            unboxedNode = frame[crcOffset];
            crcOffset += HEADER_NODE_SIZE;

            // FunctionID
            unboxedFuncID = frame[crcOffset];
            crcOffset += HEADER_FUNC_SIZE;

            // Sequence ID
            sequenceId = frame[crcOffset];
            crcOffset += HEADER_SEQUENCEID_SIZE;

            // Frame type
            frameType = (FrameType)frame[crcOffset];
            crcOffset += HEADER_FRAME_SIZE;

            // Frame size
            byte frameSize = frame[crcOffset];
            crcOffset += HEADER_SIZE_SIZE;

            // An empty payload is accepted only when the CRC directly follows the header, as in a
            // 7-byte frame checked over its first 5 bytes.
            if ((frameSize == 0) && ((crcOffset + FOOTER_CRC_SIZE) == frame.Length))
            {
                if (BitConverter.ToUInt16(frame, crcOffset) != CommUtils.Crc16Modbus.Crc16(crcOffset, frame))
                {
                    return null;
                }
                return new byte[0];
            }

            // A length byte larger than the space between header and CRC rejects the frame: length
            // 10 in a 12-byte frame leaves only 5 bytes and fails.
            if ((frame.Length - crcOffset - FOOTER_CRC_SIZE) < frameSize)
            {
                return null;
            }

            byte[] payload = new byte[frameSize];
            Buffer.BlockCopy(frame, crcOffset, payload, 0, frameSize);
            crcOffset += frameSize;

            // Checksum
            ushort crcInFrame = BitConverter.ToUInt16(frame, crcOffset);
            ushort crcCalc = CommUtils.Crc16Modbus.Crc16(crcOffset, frame);
            if (crcInFrame != crcCalc)
            {
                return null;
            }

            return payload;
        }

        protected override Err ReceiveFrame(out FrameInfo frameInfo)
        {
            var err = base.ReceiveFrame(out frameInfo);
            if (err != Err.Ok) return err;

            // A null payload stands for every rejection by UnBox: short or truncated frames as
            // well as a bad CRC.
            if (frameInfo.Payload == null) return Err.LayerModbus_CrcNotMatch;

            if (unboxedFuncID != MODBUS_BASE_FUNC_ID)
            {
                return CommErr.SetErr(Err.LayerModbus_FuncIdNotMatch, unboxedFuncID);
            }

            // Uses the same override rule as Box, so a reply is checked against the node that was
            // addressed.
            byte targetNode = overrideAddress >= 0 ? (byte)overrideAddress : this.targetNode;
            if (unboxedNode != targetNode)
            {
                return CommErr.SetErr(Err.LayerModbus_NodeNotMatch, unboxedNode, targetNode);
            }

            return err;
        }

        protected override Err GetConfig()
        {
            // The size in use before the device's configuration is read.
            int currentFrameSize = ReceiveBufferSize;

            Err err = base.GetConfig();
            if (err == Err.Ok)
            {
                // A target frame size of 512 gives 256 and one of 128 gives 128; nothing changes
                // when the result equals the current size.
                int newFrameSize = Math.Min(Config.TargetFrameSize, MODBUS_MAX_FRAME_SIZE);
                if (newFrameSize != currentFrameSize)
                {
                    // On a CommChannel485 the buffers are resized while its link is closed, and
                    // Connect reopens the link with the new sizes.
                    if (channel is CommChannel485)
                    {
                        channel.Disconnect();
                    }
                    ReceiveBufferSize = newFrameSize;
                    SendBufferSize = newFrameSize;
                    if (channel is CommChannel485)
                    {
                        channel.Connect();
                    }
                }
            }
            return err;
        }
    }
    #endregion
}
