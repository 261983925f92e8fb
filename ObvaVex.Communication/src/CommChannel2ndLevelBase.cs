using System;
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Entities;
using ObvaVex.Services;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Handles a connection with a syteria device, implementing 2nd comm level control (not acessible by app monitoring)
    /// </summary>
    internal abstract class CommChannel2ndLevelBase : DisposableEntity, ICommChannel2ndLevel
    {
        //0 because we do not want to support retries during message send, if we intend to set more than 0, custom config and all protocol must be adjusted
        const int SEND_RETRIES_MSG_LEVEL = 0;

        protected ICommChannel channel;
        protected Specs specs;

        protected bool configured;
        protected byte[] receiveMsgBuffer;
        protected int messageLengthSize;

        int maxPayloadSize;
        int receivedMsgBytes;
        int exeDelay;


        byte currentSequenceId = 18;
        
        protected int overrideAddress = -1;


        byte[] boxSended;


        /// <summary>
        /// Boxes data
        /// </summary>
        /// <param name="frameType"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        protected abstract byte[] Box(byte sequenceId, FrameType frameType, byte[] payload);

        protected abstract byte[] UnBox(byte[] frame, out byte sequenceId, out FrameType frameType);


        /// <summary>
        /// Receives a frame and decodes it to FrameInfo
        /// </summary>
        /// <param name="frameInfo"></param>
        /// <returns></returns>
        protected virtual Err ReceiveFrame(out FrameInfo frameInfo)
        {
            Err ret = Err.Ok;
            //--------------------------------->BOX HEADER
            byte sequenceId;

            do
            {
                frameInfo = new FrameInfo();

                var header = new byte[specs.HeaderSize];

                //BUSY should not change ID key and repeat the operation should be made by SEND
                //this is called by receive operation (with new ID) because Runtime just sended a response (so receive a new message, with new ID)
                ret = ReceiveHeader(header);

                if (ret != Err.Ok)
                    return ret;

                frameInfo.PayloadSize = GetPayloadSize(header);

                if (frameInfo.PayloadSize < 0)
                    return CommErr.SetErr(Err.Layer2ndLevel_InvalidResponse, frameInfo.PayloadSize);

                //finish with the remaining part of the frame (payload + footer)
                Array.Resize(ref header, specs.HeaderSize + frameInfo.PayloadSize + specs.FooterSize);
                ret = channel.Receive(header, specs.HeaderSize, frameInfo.PayloadSize + specs.FooterSize);

                if (ret != Err.Ok)
                    return ret;

                //---------------------------->BOX PAYLOAD & FOOTER
                frameInfo.Payload = UnBox(header, out sequenceId, out frameInfo.FrameType);

                //the reply mey contain an eventual older message sended due to half-closed link thus it must be ignored
                if (SequenceIdIsNewer(sequenceId))
                    return Err.Layer2ndLevel_SequenceIdNotMatch;

            } while (SequenceIdIsOlder(sequenceId));


            return ret;
        }

        /// <summary>
        /// Reads the device config from the device. Retries if busy from the beginning, if sequence ID is wrong, ignores the message and re-send the request
        /// </summary>
        /// <returns></returns>
        protected virtual Err GetConfig()
        {
            //set default sizes for the config request 
            ReceiveBufferSize = 0; //don't care of the buffer size for now, get config doesn't force send neither receive MAX data
            SendBufferSize = 0; //don't care of the buffer size for now
            SetReceiveTimeout(MinReceiveTimeout);

            Err ret = Err.Ok;

            byte[] payload = new byte[2];
            int i = 0;

            //big endian
            payload[i++] = (byte)(DevMaxFrameBufferSize >> 8);
            payload[i++] = (byte)(DevMaxFrameBufferSize);

            currentSequenceId = GetNewSequenceID(); //ensures current sequence is reset...

            var outBuffer = Box(this.currentSequenceId, FrameType.Config, payload);

            //Send request with retry capacity and ID adjustment control
            ret = Send(outBuffer, 0, outBuffer.Length, null);

            if (ret != Err.Ok)
                return ret;//retry belongs to send, the other operations (busy or invalid ID) are not to be applyed

            //------------------------------------------------------------

            var frameInfo = new FrameInfo();

            ret = ReceiveFrame(out frameInfo);

            if (ret != Err.Ok)
                return ret;

            if (frameInfo.PayloadSize < CommConfiguration.CommConfigurationSize)
                return CommErr.SetErr(Err.Layer2ndLevel_InvalidResponse, frameInfo.PayloadSize);

            var config = new CommConfiguration(frameInfo.Payload);

            if (config.TargetVersion != 1)
                return CommErr.SetErr(Err.Layer2ndLevel_TargetVersionNotMatch, config.TargetVersion, 1);

            DevMaxFrameBufferSize = config.TargetFrameSize;
            ReceiveBufferSize = config.TargetFrameSize;
            SendBufferSize = config.TargetFrameSize;
            receiveMsgBuffer = new byte[config.TargetMaxSendMessageSize]; //for instance 6 MTU of 256 bytes
            maxPayloadSize = config.TargetFrameSize - specs.HeaderSize - specs.FooterSize; //each frame has 255 bytes, we need to subtract 2 bytes (PayloadSize HEADER), [DESCRIPTION][DATA[PAYLOAD]][VALIDATION]
            this.Config = config;
            this.configured = true;

            return ret;
        }

        /// <summary>
        /// Receive just the header, BUSY return value isn't a reason to retry, because it means that the device is processing a given task
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        protected Err ReceiveHeader(byte[] buffer)
        {
            byte rcvSeqId = 0; //can't utilize the currentsequenceId because currentsequenceid will try to download n-messages BUSY and the devices/usb will continue replying to this sequence ID, and if we call send, we should pass the sequence ID to the Box => is not a good design...
            FrameType frameType = FrameType.Busy;

            Err ret;

            do
            {
                ret = channel.Receive(buffer, 0, specs.HeaderSize);

                if (ret == Err.Ok) //receive frame until this works
                {
                    //don't need to order the received values...
                    UnBox(buffer, out rcvSeqId, out frameType);

                    //desired response, from runtime..., it isn't harming any ids are changeless (receive ops return busy, never changes IDs)
                    if (frameType != FrameType.Busy)
                        break;
                }
                else if (channel.Available <= 0) //no data received... break; because ret wasn't OK (no data received...)
                    break;
            }
            while (true);

            return ret;
        }

        protected Err ReceiveAck(FrameType frameType)
        {
            var frameInfo = new FrameInfo();

            Err ret = ReceiveFrame(out frameInfo);

            if (ret != Err.Ok)
                return ret;

            if (frameInfo.FrameType != frameType)
                return CommErr.SetErr(Err.Layer2ndLevel_InvalidAckType, frameInfo.FrameType, frameType);

            //success... response received
            if (frameInfo.PayloadSize <= 0)
                return ret;

            //runtime answered, but msg received had more than user requested desired buffer...
            //fail, because the received data isn't completed by user thus consume this receved request...
            return CommErr.SetErr(Err.Layer2ndLevel_AbortReceived, BitConverter.ToInt32(frameInfo.Payload, 0)); //int errorCode follows the frame type..
        }

        protected byte GetNewSequenceID()
        {
            //if it gets more than 255; goes back to 1; because 0 is used to set the initial message (config)
            return (byte)(this.currentSequenceId == 255 ? 1 : this.currentSequenceId + 1);
        }

        protected byte GetPreviousSequenceID()
        {
            return (byte)(this.currentSequenceId == 1 ? 255 : this.currentSequenceId - 1);
        }

        /// <summary>
        /// Request/Response model.
        /// 
        /// - Fragmentate data using maxPayloadSize: Fragmentate data in packets of maxPayloadSize (Layer2), and send them 1 by 1 with ACK control
        /// - Retries waiting for acks/answers, resending the last frame, up to the spec default retries
        /// 
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="onProgress"></param>
        /// <returns></returns>
        private Err Request(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            //there isn't any moment where the config might fail and the is still a configuration from a previous connection
            if (!configured)
            {
                return channel.Send(buffer, offset, count, onProgress);
            }

            //FILL the local input buffer, to give Layer semantic consistency, so the 'offset' is always zero
            var localBuffer = new byte[count];

            Buffer.BlockCopy(buffer, offset, localBuffer, 0, count);

            Err ret = Err.Ok;
            
            //send first frame first, if there is a reponse retry, otherwise generate all the other frames and send it until get to the end (will be ony one if size < maxPayload...)
            var frameInfo = new FrameInfo();
            
            //start variables to control post-fragmentation ack
            int dataPos = 0;
            
            if (localBuffer.Length < maxPayloadSize) //can fit in one packet, no specific message type
            {
                frameInfo = new FrameInfo(FrameType.SingleFrame, localBuffer);

                ret = SendRequest(frameInfo);

                if (ret != Err.Ok)
                    return ret;

                ret = ReceiveAnswer(onProgress);
            }
            else
            {
                int sentDataXFrame = 0;

                //FIRST FRAME
                int dataWritten = 0;

                frameInfo = FillFrame(localBuffer, dataPos, FrameType.FirstFrame, maxPayloadSize, out dataWritten);

                dataPos += dataWritten;

                ret = SendRequest(frameInfo); //sending message length

                if (ret != Err.Ok)
                    return ret;

                
                ret = onProgress?.Invoke(dataPos, localBuffer.Length) ?? Err.Ok;

                if (ret != Err.Ok)
                    return ret;


                //WAIT for FirstFrame ACK. this is necessary in order to allocate the necessary memory to receive the fragmented data in the runtime side
                ret = Retry(() => this.ResendRequest(), () => this.ReceiveAck(frameInfo.FrameType));

                if (ret != Err.Ok)
                    return ret;
                
                sentDataXFrame = frameInfo.PayloadSize;

                while (dataPos < localBuffer.Length)
                {
                    if (dataPos + maxPayloadSize < localBuffer.Length) //middle Frame
                        frameInfo = FillFrame(localBuffer, dataPos, FrameType.MiddleFrame, maxPayloadSize, out dataWritten);
                    else //last frame, can't fit another frame
                        frameInfo = FillFrame(localBuffer, dataPos, FrameType.LastFrame, maxPayloadSize, out dataWritten);

                    dataPos += dataWritten;
                    
                    /* Send the frame */
                    ret = SendRequest(frameInfo);

                    if (ret != Err.Ok)
                        return ret;

                    //give chance to user to abort operation or show progress...
                    ret = onProgress?.Invoke(dataPos, localBuffer.Length) ?? Err.Ok;

                    if (ret != Err.Ok)
                        return ret;
                    
                    //last frame sent, no ack is expected (the runtime knows the message length from the first frame)
                    if (frameInfo.FrameType != FrameType.MiddleFrame)
                        break;

                    /* Wait for ack */
                    ret = Retry(() => this.ResendRequest(), () => this.ReceiveAck(frameInfo.FrameType));

                    if (ret != Err.Ok)
                        return ret;

                    //count returned frames
                    sentDataXFrame += frameInfo.PayloadSize;
                }

                /* Wait for the result */
                ret = ReceiveAnswer(onProgress);
            }

            return ret;
        }

        /// <summary>
        /// boxes frameInfo -> and sends the box
        /// </summary>
        /// <returns></returns>
        private Err SendRequest(FrameInfo frameInfo)
        {
            this.currentSequenceId = GetNewSequenceID();

            boxSended = Box(currentSequenceId, frameInfo.FrameType, frameInfo.Payload);

            //boxSended is kept so it can be resent without reboxing
            Err ret = channel.Send(boxSended, 0, boxSended.Length);

            return ret;
        }

        private Err ResendRequest()
        {
            //no need to update sequence ID because it is resending previous message so normal Receive will function using the previous SequenceID 
            Err ret = channel.Send(boxSended, 0, boxSended.Length);

            return ret;
        }

        /// <summary>
        /// Receives an answer to a sent message (Request/Response Pattern) and process
        /// </summary>
        /// <param name="onProgress"></param>
        private Err ReceiveAnswer(Func<int, int, Err> onProgress)
        {
            var frameInfo = new FrameInfo();

            Err ret = Err.Ok;


            //the receive timeout is set to the execution delay, so the answer may take longer to be computed by the device
            channel.SetReceiveTimeout(exeDelay);


            ret = Retry(() => this.ResendRequest(), () =>
            {
                ret = ReceiveFrame(out frameInfo);

                return ret;
            });


            if (ret != Err.Ok)
            {
                this.currentSequenceId = GetPreviousSequenceID(); // Como a mensagem foi perdida, o runtime deve estar com a sequência anterior, essa atualização é necessária para fazer o comunicacao funcionar quando o usuário tenta repetir a mesma mensagem (put database, download, etc.)
                return ret;
            }


            int offset = 0;

            switch (frameInfo.FrameType)
            {
                case FrameType.SingleFrame:
                    if (!FrameFits(frameInfo, offset))
                        return CommErr.SetErr(Err.Layer2ndLevel_InvalidMsgLen, frameInfo.Payload.Length);

                    offset = StoreFrame(frameInfo, offset);
                    break;
                case FrameType.FirstFrame:

                    uint expectedMsgLen = 0;
                    ret = CheckMessageLength(frameInfo, out expectedMsgLen);

                    if (ret != Err.Ok)
                        return ret;

                    if (!FrameFits(frameInfo, offset))
                        return CommErr.SetErr(Err.Layer2ndLevel_InvalidMsgLen, frameInfo.Payload.Length);

                    offset = StoreFrame(frameInfo, offset);
                    
                    ret = SendContinue(frameInfo.FrameType);
                    if (ret != Err.Ok)
                        return ret;

                    do
                    {
                        //second0 (continue...) will need retry too...
                        ret = Retry(() => this.ResendRequest(), () =>
                        {
                            ret = ReceiveFrame(out frameInfo);

                            return ret;
                        });
                        
                        if (ret != Err.Ok)
                            return ret;

                        //continue retry, not shared with sender because sender has control over onprogress...
                        ret = onProgress?.Invoke(offset, (int)expectedMsgLen) ?? Err.Ok;

                        if (ret != Err.Ok)
                            return ret;

                        if (!FrameFits(frameInfo, offset))
                            return CommErr.SetErr(Err.Layer2ndLevel_InvalidMsgLen, offset + frameInfo.Payload.Length);

                        offset = StoreFrame(frameInfo, offset);

                        //continue receiving data
                        if (frameInfo.FrameType == FrameType.MiddleFrame)
                        {
                            ret = SendContinue(frameInfo.FrameType);

                            if (ret != Err.Ok)
                                return ret;
                        }

                    } while (frameInfo.FrameType == FrameType.MiddleFrame);

                    //message completed...
                    if (offset != expectedMsgLen)
                        return CommErr.SetErr(Err.Layer2ndLevel_InvalidMsgLen, offset);

                    break;
                default:
                    return CommErr.SetErr(Err.Layer2ndLevel_UnknownResponseType, frameInfo.FrameType);
            }

            //store the overall message size 
            receivedMsgBytes = offset;

            return ret;
        }

        //---------------------------These methods are seenseless for simple command call
        /// <summary>
        /// Message length contains total message size. Checks if the desired length fits with the reserved length
        /// </summary>
        /// <param name="frameInfo"></param>
        /// <param name="expectedMsgLen"></param>
        /// <returns></returns>
        Err CheckMessageLength(FrameInfo frameInfo, out uint expectedMsgLen)
        {
            //start values...
            expectedMsgLen = 0;

            if (frameInfo.Payload.Length < 4)
                return CommErr.SetErr(Err.Layer2ndLevel_InvalidMsgLen, frameInfo.Payload.Length);

            /**  MESSAGE RECEIVED... 
             *  MAX RUNTIME MSG SIZE IS STABILISHED BY GET CONFIG, IF A PREVIOUS RT VERSION IS USED, THE CONFIG MESSAGE RETURNS SMALLER DATA, 
             *  BUT IF RUNTIME SENDS MORE DATA THEN THE DECLARED IN CONFIG MESSAGE THIS WILL BREAK... 
             **/
            var outMsgLength = BitConverter.ToUInt32(frameInfo.Payload, 0);

            if (outMsgLength <= 0)
                return CommErr.SetErr(Err.Layer2ndLevel_InvalidMsgLen, 0);

            if (outMsgLength > receiveMsgBuffer.Length)
            {
                SendAbort(frameInfo.FrameType, 4); //abort operation because local buffer isn't big enough

                throw new Exception($"Runtime wants to send a message of {outMsgLength} bytes but with GetConfig() Runtime declared to send messages of max {receiveMsgBuffer.Length} bytes");
            }

            expectedMsgLen = outMsgLength;

            return Err.Ok;
        }

        private FrameInfo FillFrame(byte[] data, int dataPos, FrameType frameType, int maxPayloadSize, out int dataWritten)
        {
            dataWritten = 0;

            int dataWritePos = 0;
            int payload = maxPayloadSize;

            var frameInfo = new FrameInfo();

            frameInfo.FrameType = frameType;

            switch (frameType)
            {
                case FrameType.FirstFrame:

                    dataWritePos = messageLengthSize;
                    payload = maxPayloadSize - messageLengthSize;

                    frameInfo = new FrameInfo(frameType, new byte[maxPayloadSize]);

                    //the message length is written at the beginning of the first frame payload
                    Buffer.BlockCopy(BitConverter.GetBytes((uint)data.Length), 0, frameInfo.Payload, 0, messageLengthSize);

                    break;
                case FrameType.MiddleFrame:
                    frameInfo = new FrameInfo(frameType, new byte[maxPayloadSize]);
                    break;
                case FrameType.LastFrame:
                    payload = data.Length - dataPos;
                    frameInfo = new FrameInfo(frameType, new byte[payload]);
                    break;
            }

            //append DATA to the payload after the message length bytes (first frame only)
            Buffer.BlockCopy(data, dataPos, frameInfo.Payload, dataWritePos, payload);

            dataWritten = payload;

            return frameInfo;
        }

        int StoreFrame(FrameInfo frameInfo, int messageOffset)
        {
            int dataReadPos = 0;
            int payload = frameInfo.Payload.Length;

            if (frameInfo.FrameType == FrameType.FirstFrame)
            {
                dataReadPos = messageLengthSize;
                payload -= messageLengthSize;
            }

            Buffer.BlockCopy(frameInfo.Payload, dataReadPos, receiveMsgBuffer, messageOffset, payload);

            messageOffset += payload;

            return messageOffset;
        }

        private bool FrameFits(FrameInfo frameInfo, int messageOffset)
        {
            if (frameInfo.Payload == null || receiveMsgBuffer == null)
                return false;

            long payload = frameInfo.Payload.Length;

            if (frameInfo.FrameType == FrameType.FirstFrame)
                payload -= messageLengthSize;

            return payload >= 0 && messageOffset >= 0 && messageOffset + payload <= receiveMsgBuffer.Length;
        }

        //just sends a continue frame...
        Err SendContinue(FrameType frameType)
        {
            this.currentSequenceId = GetNewSequenceID();

            switch (frameType)
            {
                case FrameType.FirstFrame:
                    frameType = FrameType.ContinueFirstFrame;
                    break;
                case FrameType.MiddleFrame:
                    frameType = FrameType.ContinueMiddleFrame;
                    break;
                case FrameType.LastFrame:
                    frameType = FrameType.ContinueLastFrame;
                    break;
            }

            boxSended = Box(this.currentSequenceId, frameType, new byte[0]);

            //these msgs do not need retry, because we resend request later if the reply returns errors...
            Err ret = channel.Send(boxSended, 0, boxSended.Length);

            return ret;
        }

        /// <summary>
        /// Sends an abort frame with the given error code
        /// </summary>
        /// <param name="frameType"></param>
        /// <returns></returns>
        Err SendAbort(FrameType frameType, int errorCode)
        {
            this.currentSequenceId = GetNewSequenceID();

            boxSended = Box(this.currentSequenceId, frameType, BitConverter.GetBytes(errorCode));

            return channel.Send(boxSended, 0, boxSended.Length);
        }
        //---------------------------These methods are seenseless for simple command call

        /// <summary>
        /// returns the msg previously received from runtime...
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <param name="onProgress"></param>
        private Err Receive(byte[] buffer, int offset, ref int count, Func<int, int, Err> onProgress)
        {
            if (!configured)
                return channel.Receive(buffer, offset, count, onProgress);

            //it occurs when user wants to get all devices defines config, etc...   
            if (count <= 0)
                count = receivedMsgBytes;

            //checks the receive buffer
            if (buffer.Length < count)
                return CommErr.SetErr(Err.Layer2ndLevel_ReceiveBufferTooSmall, buffer.Length, count);

            Buffer.BlockCopy(receiveMsgBuffer, offset, buffer, 0, count);

            return onProgress?.Invoke(count, buffer.Length) ?? Err.Ok;
        }

        //--------------------------------> RETRIABLE design pattern

        /// <summary>
        /// This method is used to retry 
        ///send/receive the packet within the spec default retries if receive returns an error
        /// </summary>
        /// <param name="resendFunc"></param>
        /// <param name="receiveFunc"></param>
        /// <returns></returns>
        private Err Retry(Func<Err> resendFunc, Func<Err> receiveFunc)
        {
            var specRetries = this.specs.DefaultRetries;

            var ret = receiveFunc();

            //continue retry while retries > 0 and receive frame returns error code
            for (; ret != Err.Ok && specRetries > 0; ret = receiveFunc(), specRetries--)
                resendFunc();

            return ret;
        }
        //--------------------------------< RETRIABLE design pattern

        protected virtual ushort GetPayloadSize(byte[] data)
        {
            switch (this.specs.PayloadSizeSize)
            {
                case 1:
                    return data[this.specs.PayloadSizeOffset];
                default:
                    return BitConverter.ToUInt16(data, this.specs.PayloadSizeOffset);
            }
        }

        private bool SequenceIdIsOlder(int received)
        {
            if (currentSequenceId == 1 && received == 255)
                return true;

            return received < currentSequenceId;
        }

        private bool SequenceIdIsNewer(int received)
        {
            if (currentSequenceId == 255 && received == 1)
                return true;

            return received > currentSequenceId;
        }

        protected struct FrameInfo
        {
            public FrameType FrameType;
            public byte[] Payload;
            public ushort PayloadSize;

            public FrameInfo(FrameType frameType, byte[] payload)
            {
                this = new FrameInfo();
                FrameType = frameType;
                Payload = payload;
                PayloadSize = (ushort)payload.Length;
            }
        }

        protected enum FrameType
        {
            SingleFrame = 0,
            FirstFrame = 1,
            MiddleFrame = 2,
            LastFrame = 3,
            ContinueFirstFrame = 11,
            ContinueMiddleFrame = 12,
            ContinueLastFrame = 13,
            Config = 0xFF,
            Busy = 0xAA,
        };

        protected struct Specs
        {
            public int DefaultRetries;
            //Since no content in this field is a small var value it was decided not to remove the redundancy of the 3 variables, keep uniform
            public int HeaderSize;
            public int PayloadSizeOffset;
            public int PayloadSizeSize;
            //^

            public int FooterSize;
        }



        //ICommChannel implementation

        public CommConfiguration Config { get => channel.Config; set => channel.Config = value; }
        public int TransmissionSpeed => channel.TransmissionSpeed;
        public int SendTimeout => this.channel.SendTimeout;
        public int ReceiveTimeout => this.channel.ReceiveTimeout;
        public int SendBufferSize { get => this.channel.SendBufferSize; set => this.channel.SendBufferSize = value; }
        public int ReceiveBufferSize { get => this.channel.ReceiveBufferSize; set => this.channel.ReceiveBufferSize = value; }
        public bool Connected => this.channel.Connected;
        public int Available => this.channel.Available;
        /// <summary>
        /// Always zero, retries at this level are handled by the spec default retries.
        /// </summary>
        public int SendRetries => SEND_RETRIES_MSG_LEVEL;
        public int MinReceiveTimeout => channel.MinReceiveTimeout;
        ///<summary>
        /// Possibility to change buffer size in runtime
        ///</summary>
        public int DevMaxFrameBufferSize
        {
            get => BaseChannel?.DevMaxFrameBufferSize ?? 0;
            set
            {
                if (this.BaseChannel != null)
                    this.BaseChannel.DevMaxFrameBufferSize = value;
            }
        }

        public virtual int ConnectionRetryCount { get => channel.ConnectionRetryCount; }

        public event EventHandler<ConnectionStatus> ConnectionStatusChanged;

        public Err Connect()
        {
            var ret = this.channel.Connect();

            if (ret == Err.Ok)
                this.ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Connected);

            return ret;
        }
        public Err Disconnect()
        {
            var ret = this.channel.Disconnect();

            if (ret == Err.Ok)
                this.ConnectionStatusChanged?.Invoke(this, ConnectionStatus.Disconnected);

            //avoid that a config error connects to the previous connection config...
            this.configured = false;

            return ret;
        }
        /// <summary>
        /// Has no retries because is called during connection/another commands, it can't avoid the actual retry procedure
        /// </summary>
        public void Reset()
        {
            this.channel.Reset();

            //avoid that a config error connects to the previous connection config...
            this.configured = false;
        }
        public Err Send(byte[] buffer, Func<int, int, Err> onProgress)
        {
            return Send(buffer, 0, buffer.Length, onProgress);
        }
        public Err Send(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            return Request(buffer, offset, count, onProgress);
        }
        public Err Receive(byte[] buffer, int count, Func<int, int, Err> onProgress)
        {
            //just repass the function
            return Receive(buffer, 0, count, onProgress);
        }
        public Err Receive(byte[] buffer, int offset, int count, Func<int, int, Err> onProgress)
        {
            return Receive(buffer, offset, ref count, onProgress);
        }

        /// <summary>
        /// Reads the device configuration and returns its extra data
        /// </summary>
        /// <param name="extraData"></param>
        /// <returns></returns>
        public Err GetConfiguration(out byte[] extraData)
        {
            var ret = GetConfig();

            extraData = Config.TargetExtraData;

            return ret;
        }

        public void SetReceiveTimeout(int timeoutMs)
        {
            this.channel.SetReceiveTimeout(timeoutMs);
        }

        public ICommChannel BaseChannel => channel;
        public int HeaderSize => specs.HeaderSize;
        public int FooterSize => specs.FooterSize;

        public int GetReceivedMessageSize()
        {
            return receivedMsgBytes;
        }
        public void SetExecutionDelay(int exeDelay)
        {
            this.exeDelay = exeDelay;
        }
        public void OverrideAddress(int address)
        {
            this.overrideAddress = address;
        }
        protected override void OnDispose()
        {
            this.channel?.Dispose();

            base.OnDispose();
        }
    }

    public class SerialCfg : IEquatable<SerialCfg>
    {
        public string ComPort { get; set; }
        public const Baudrates DEFAULT_BAUDRATE = Baudrates.Baud_115200;
        public const Bits DEFAULT_DATABITS = Bits.Bits_8;
        public const StopBits DEFAULT_STOPBITS = StopBits.One;
        public const Parity DEFAULT_PARITY = Parity.None;

        public Baudrates BaudRate { get; set; } = DEFAULT_BAUDRATE;
        public Bits DataBits { get; set; } = DEFAULT_DATABITS;
        public StopBits StopBits { get; set; } = DEFAULT_STOPBITS;
        public Parity Parity { get; set; } = DEFAULT_PARITY;

        /// <summary>
        /// Get the default serial port configuration...
        /// </summary>
        /// <param name="comPort">"COMX" ex: COM1, or "/dev/ttyUSBX", ex:  /dev/ttyUSB0</param>
        public SerialCfg(string comPort = null)
        {
            this.ComPort = comPort;
        }

        public override string ToString()
        {
            return $"{this.ComPort}:{this.BaudRate}{this.DataBits}{this.Parity.ToString().Substring(0, 1)}{(int)this.StopBits}";
        }

        public bool Equals(SerialCfg other)
        {
            return this.ComPort == other.ComPort &&
                this.BaudRate == other.BaudRate &&
                this.DataBits == other.DataBits &&
                this.StopBits == other.StopBits &&
                this.Parity == other.Parity;
        }

        /// <summary>
        /// Parse a string containing a serial configuration into a object
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public bool Parse(string cfg)
        {
            if (cfg.Length <= 3)
                return false;

            if (!Enum.TryParse(cfg.Substring(0, cfg.Length - 3), out Baudrates baudRate))
                return false;

            this.BaudRate = baudRate;

            if (!Enum.TryParse(cfg.Substring(cfg.Length - 3, 1), out Bits bits))
                return false;

            this.DataBits = bits;

            var parit = cfg.Substring(cfg.Length - 2, 1);

            Parity parity = Parity.None;
            
            bool isOk = false;

            foreach(var parEnum in Enum.GetNames(typeof(Parity)))
            {
                if(parEnum.Substring(0, 1) == parit)
                {
                    if(Enum.TryParse(parEnum, out parity))
                    {
                        isOk = true;
                        break;
                    }
                }
            }

            if (!isOk)
                return false;

            this.Parity = parity;

            if (!Enum.TryParse(cfg.Substring(cfg.Length - 1, 1), out StopBits stopBits))
                return false;

            this.StopBits = stopBits;

            return true;
        }
    }
}
