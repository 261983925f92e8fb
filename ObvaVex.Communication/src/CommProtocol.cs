using ObvaVex.Communication.CommMasterTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Command layer under <see cref="CommMaster"/>: every command goes through its prioritised queue, one exchange at a time on the channel.
    /// 
    /// One message per command, little-endian, inside the channel's framing (Frames, Modbus, ModbusTcp or none):
    /// request [command u8][flags u8][session u16][data length u16][data],
    /// reply   [command u8][status u8][session u16][data length u16][data].
    /// Flags bit 0 is "compact": the command belongs to the session in the header, and the device refuses it with
    /// <see cref="ReplyStatus.WrongSession"/> when that is not its current session. GetRTInfo/GetRTInfoExtended open the session
    /// (the reply's session is adopted); the other commands sent not compact (compatibility, download/upload, start/clear, shutdown...)
    /// are executed whatever the session, as they come before a session exists, can restart the runtime or go to a broadcast node.
    /// A reply carries the device's current session and a <see cref="ReplyStatus"/>; any status but Ok has no data.
    /// A refused session (the device restarted) closes the link, calls the onDisconnect of <see cref="Connect"/> and returns
    /// <see cref="Err.Master_NotConnected"/>; an unknown command returns <see cref="Err.Protocol_VersionError"/>, the other statuses their Protocol_* error.
    /// </summary>
    public class CommProtocol
    {
        /// <summary>
        /// Status byte of a reply
        /// </summary>
        internal enum ReplyStatus : byte
        {
            Ok = 0,
            /// <summary>Command unknown or refused by the device</summary>
            UnknownCommand = 1,
            /// <summary>Compact command with a session that is not the device's current one</summary>
            WrongSession = 2,
            /// <summary>Command failed (bad parameters, address out of range...)</summary>
            ExecError = 3,
            /// <summary>Request longer than the device can receive</summary>
            RequestTooLong = 4,
            /// <summary>Reply would be longer than the device can send</summary>
            ReplyTooLong = 5,
            /// <summary>The runtime engine is not running</summary>
            EngineNotRunning = 6,
            /// <summary>The command did not complete in time on the device</summary>
            ExecTimeout = 7,
        }

        const int HEADER_SIZE = 6;
        const byte FLAG_COMPACT = 0x01;
        const int MAX_STALE_REPLIES = 4;

        readonly ICommChannel channel;

        readonly object channelLock = new object();
        readonly object queueLock = new object();
        readonly List<QueuedCmd> queue = new List<QueuedCmd>();
        long queueOrder;
        bool executing;
        double averageCommandMs;

        volatile bool connected;
        int connectionLost;
        Func<string> onDisconnect;
        ushort session;
        int overrideAddress = -1;

        /// <summary>
        /// Occurs when a command has been exchanged with the device, with its result
        /// </summary>
        public event EventHandler<Err> OnTransmission;

        /// <summary>
        /// Extra data of the device's configuration, read at connection
        /// </summary>
        public ExtraData TargetExtraData { get; private set; }

        /// <summary>
        /// Max data bytes of a command sent to the device (its max message size less the command header)
        /// </summary>
        public int MaxSendCommandDataSize { get; private set; }

        /// <summary>
        /// Max data bytes of a reply from the device (its max message size less the command header)
        /// </summary>
        public int MaxReceiveCommandDataSize { get; private set; }

        /// <summary>
        /// True while connected, with the link up and the session alive
        /// </summary>
        public bool Connected => connected && channel != null && channel.Connected;

        /// <summary>
        /// Max frame buffer size of the channel
        /// </summary>
        public int DevMaxFrameBufferSize
        {
            get => channel?.DevMaxFrameBufferSize ?? 0;
            set
            {
                if (channel != null)
                    channel.DevMaxFrameBufferSize = value;
            }
        }

        public CommProtocol(ICommChannel channel)
        {
            this.channel = channel;

            if (channel != null)
                channel.ConnectionStatusChanged += Channel_ConnectionStatusChanged;
        }

        /// <summary>
        /// Opens the channel and reads the device configuration (message sizes and extra data)
        /// </summary>
        /// <param name="onDisconnect">Called when the connection is lost (link down or session lost)</param>
        public Err Connect(Func<string> onDisconnect)
        {
            if (channel == null)
                return Err.Master_NotConnected;

            lock (channelLock)
            {
                this.onDisconnect = onDisconnect;
                connected = false;
                session = 0;

                if (channel.Connected)
                    channel.Disconnect();

                Err err = channel.Connect();
                if (err != Err.Ok)
                    return err;

                err = channel.GetConfiguration(out byte[] extraData);
                if (err != Err.Ok)
                {
                    channel.Disconnect();
                    return err;
                }

                var flags = (extraData != null && extraData.Length > 0) ? (ExtraDataFlags)extraData[0] : 0;
                TargetExtraData = new ExtraData
                {
                    ForceModbusEncapsulation = flags.HasFlag(ExtraDataFlags.ExtraDataForceModbusEncapsulationFlag),
                    ForceFramesEncapsulation = flags.HasFlag(ExtraDataFlags.ExtraDataForceFramesEncapsulationFlag),
                };

                var config = channel.Config;
                MaxSendCommandDataSize = Math.Max(0, config.TargetMaxReceiveMessageSize - HEADER_SIZE);
                MaxReceiveCommandDataSize = Math.Max(0, config.TargetMaxSendMessageSize - HEADER_SIZE);

                Interlocked.Exchange(ref connectionLost, 0);
                connected = true;

                return Err.Ok;
            }
        }

        /// <summary>
        /// Closes the channel; commands still queued then fail as not connected
        /// </summary>
        public Err Disconnect()
        {
            if (channel == null)
                return Err.Ok;

            lock (channelLock)
            {
                connected = false;
                session = 0;

                return channel.Disconnect();
            }
        }

        /// <summary>
        /// Max data bytes of a command, less <paramref name="subtractExtra"/>
        /// </summary>
        public int GetMaxSendSize(int subtractExtra = 0)
        {
            return Math.Max(0, MaxSendCommandDataSize - subtractExtra);
        }

        /// <summary>
        /// Max data bytes of a reply, less <paramref name="subtractExtra"/>
        /// </summary>
        public int GetMaxReceiveSize(int subtractExtra = 0)
        {
            return Math.Max(0, MaxReceiveCommandDataSize - subtractExtra);
        }

        /// <summary>
        /// Sends the next commands to <paramref name="address"/> (Modbus node) instead of the configured one; -1 restores it
        /// </summary>
        public void OverrideAddress(int address)
        {
            lock (channelLock)
            {
                overrideAddress = address;
                (channel as ICommChannel2ndLevel)?.OverrideAddress(address);
            }
        }

        /// <summary>
        /// Executes one command through the queue (normal priority)
        /// </summary>
        /// <param name="size">In: max reply bytes expected in <paramref name="result"/>; out: reply bytes received</param>
        /// <param name="timeout">Time the device may take to answer, in milliseconds</param>
        public Err ExecuteCommand(Commands id, byte[] data, bool compact, byte[] result, ref int size, int timeout,
                                  Func<int, int, Err> writeProgress = null, Func<int, int, Err> readProgress = null)
        {
            using (var cmd = new CommCmd(id, data, result, size, CommCmdPriority.Normal, compact, timeout, writeProgress, readProgress))
            {
                var err = Run(new[] { cmd });
                size = cmd.ResultSize;
                return err;
            }
        }

        /// <summary>
        /// Executes the commands through the queue by priority; after a failed one the rest are not sent
        /// </summary>
        /// <returns>Error description of the first failed command, empty if all succeeded</returns>
        public string ExecuteCommands(CommCmd[] cmds)
        {
            return CommErr.GetErrDescr(Run(cmds));
        }

        /// <summary>
        /// Extimated milliseconds to execute the commands waiting in the queue, from the average command time
        /// </summary>
        public int ExtimatedTimeToEmptyCommQueue()
        {
            lock (queueLock)
            {
                int pending = queue.Count + (executing ? 1 : 0);
                return (int)Math.Ceiling(pending * averageCommandMs);
            }
        }

        /// <summary>
        /// Runs <paramref name="action"/> with exclusive use of the channel (no command is exchanged meanwhile)
        /// </summary>
        public void ExectuteSafeAction(Action action)
        {
            lock (channelLock)
            {
                action?.Invoke();
            }

            NotifyConnectionLost();
        }

        Err Run(CommCmd[] cmds)
        {
            if (cmds == null || cmds.Length == 0)
                return Err.Ok;

            var batch = new Batch();
            var mine = new List<QueuedCmd>();

            lock (queueLock)
            {
                foreach (var cmd in cmds)
                {
                    cmd.Executed?.Reset();
                    var queued = new QueuedCmd { Cmd = cmd, Batch = batch, Order = queueOrder++ };
                    mine.Add(queued);
                    queue.Add(queued);
                }
            }

            // whoever holds the channel serves the queue by priority, so commands of other threads may run here first (or ours there)
            lock (channelLock)
            {
                while (!mine.TrueForAll(q => q.Done))
                {
                    QueuedCmd next = null;

                    lock (queueLock)
                    {
                        foreach (var q in queue)
                            if (next == null || q.Cmd._priority > next.Cmd._priority || (q.Cmd._priority == next.Cmd._priority && q.Order < next.Order))
                                next = q;

                        queue.Remove(next);
                        executing = (next != null);
                    }

                    if (next == null)
                        break;

                    Execute(next);

                    lock (queueLock)
                        executing = false;
                }
            }

            NotifyConnectionLost();

            return batch.Error;
        }

        void Execute(QueuedCmd queued)
        {
            var cmd = queued.Cmd;
            cmd.Executing = true;

            Err err = queued.Batch.Error;

            if (err == Err.Ok)
            {
                int size = cmd.ResultSize;
                var watch = Stopwatch.StartNew();

                err = Exchange(cmd.Id, cmd.Data, cmd.CompactCmd, cmd.Result, ref size, cmd.TimeoutMs, cmd.WriteProgress, cmd.ReadProgress, cmd.OverrideAddress);

                watch.Stop();
                lock (queueLock)
                    averageCommandMs = (averageCommandMs == 0) ? watch.Elapsed.TotalMilliseconds : (averageCommandMs * 7 + watch.Elapsed.TotalMilliseconds) / 8;

                cmd.ResultSize = size;
                queued.Batch.Error = err;

                OnTransmission?.Invoke(this, err);
            }

            cmd.Error = (int)err;
            cmd.Executing = false;
            queued.Done = true;
            cmd.Executed?.Set();
        }

        /// <summary>
        /// Sends one request and reads its reply (caller holds the channel)
        /// </summary>
        Err Exchange(Commands id, byte[] data, bool compact, byte[] result, ref int size, int timeout,
                     Func<int, int, Err> writeProgress, Func<int, int, Err> readProgress, int cmdAddress)
        {
            if (!Connected)
                return Err.Master_NotConnected;

            int dataLength = data?.Length ?? 0;
            if (dataLength > MaxSendCommandDataSize)
                return CommErr.SetErr(Err.Protocol_ExceededSendingMaxDataLength, dataLength, MaxSendCommandDataSize);

            int capacity = (result == null) ? 0 : Math.Min(Math.Max(size, 0), result.Length);

            var request = new byte[HEADER_SIZE + dataLength];
            request[0] = (byte)id;
            request[1] = compact ? FLAG_COMPACT : (byte)0;
            Buffer.BlockCopy(BitConverter.GetBytes(session), 0, request, 2, 2);
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)dataLength), 0, request, 4, 2);
            if (dataLength > 0)
                Buffer.BlockCopy(data, 0, request, HEADER_SIZE, dataLength);

            // a 2nd level (Frames, Modbus) exchanges whole messages and keeps the reply; a plain channel is a byte stream
            var layer2 = channel as ICommChannel2ndLevel;
            bool buffered = (layer2 != null) && (layer2.HeaderSize > 0);

            if (layer2 != null)
                layer2.SetExecutionDelay(timeout);
            else
                channel.SetReceiveTimeout(timeout);

            if (cmdAddress >= 0)
                layer2?.OverrideAddress(cmdAddress);

            try
            {
                if (!buffered)
                    DiscardStaleBytes();

                Err err = channel.Send(request, 0, request.Length, writeProgress);
                if (err != Err.Ok)
                    return CheckLink(err);

                var header = new byte[HEADER_SIZE];
                byte[] payload;

                for (int stale = 0; ; stale++)
                {
                    err = buffered ? ReceiveMessage(layer2, header, out payload, readProgress) : ReceiveStream(header, out payload, readProgress);
                    if (err != Err.Ok)
                        return CheckLink(err);

                    if (header[0] == (byte)id)
                        break;

                    // on a stream, a reply left from an aborted command is skipped
                    if (buffered || stale >= MAX_STALE_REPLIES)
                        return CommErr.SetErr(Err.Protocol_ExeCmdError, header[0], (byte)id);
                }

                var status = (ReplyStatus)header[1];
                var replySession = BitConverter.ToUInt16(header, 2);
                bool opensSession = (id == Commands.GetRTInfo) || (id == Commands.GetRTInfoExtended);

                if ((status == ReplyStatus.WrongSession) || (status == ReplyStatus.Ok && compact && !opensSession && replySession != session))
                    return SessionLost(replySession);

                if (status != ReplyStatus.Ok)
                    return MapStatus(status, id);

                if (payload.Length > capacity)
                    return CommErr.SetErr(Err.Protocol_ExceededReceivingMaxDataLength, payload.Length, capacity);

                if (payload.Length > 0)
                    Buffer.BlockCopy(payload, 0, result, 0, payload.Length);
                size = payload.Length;

                if (opensSession)
                    session = replySession;

                return Err.Ok;
            }
            finally
            {
                if (cmdAddress >= 0)
                    layer2?.OverrideAddress(overrideAddress);
            }
        }

        Err ReceiveMessage(ICommChannel2ndLevel layer2, byte[] header, out byte[] payload, Func<int, int, Err> readProgress)
        {
            payload = new byte[0];

            int total = layer2.GetReceivedMessageSize();
            if (total < HEADER_SIZE)
                return CommErr.SetErr(Err.Protocol_ExeCmdError, total, HEADER_SIZE);

            Err err = channel.Receive(header, 0, HEADER_SIZE, null);
            if (err != Err.Ok)
                return err;

            int length = BitConverter.ToUInt16(header, 4);
            if (HEADER_SIZE + length != total)
                return CommErr.SetErr(Err.Protocol_ExeCmdError, total, HEADER_SIZE + length);

            payload = new byte[length];
            return (length > 0) ? channel.Receive(payload, HEADER_SIZE, length, readProgress) : Err.Ok;
        }

        Err ReceiveStream(byte[] header, out byte[] payload, Func<int, int, Err> readProgress)
        {
            payload = new byte[0];

            Err err = channel.Receive(header, 0, HEADER_SIZE, null);
            if (err != Err.Ok)
                return err;

            int length = BitConverter.ToUInt16(header, 4);
            if (length > MaxReceiveCommandDataSize)
                return CommErr.SetErr(Err.Protocol_ExceededReceivingMaxDataLength, length, MaxReceiveCommandDataSize);

            payload = new byte[length];
            return (length > 0) ? channel.Receive(payload, 0, length, readProgress) : Err.Ok;
        }

        void DiscardStaleBytes()
        {
            var trash = new byte[256];

            for (int available = channel.Available; available > 0; available = channel.Available)
                if (channel.Receive(trash, 0, Math.Min(available, trash.Length), null) != Err.Ok)
                    break;
        }

        static Err MapStatus(ReplyStatus status, Commands id)
        {
            switch (status)
            {
                case ReplyStatus.UnknownCommand:
                    return CommErr.SetErr(Err.Protocol_VersionError, id);
                case ReplyStatus.RequestTooLong:
                    return CommErr.SetErr(Err.Protocol_ExceededSendingMaxDataLength, id);
                case ReplyStatus.ReplyTooLong:
                    return CommErr.SetErr(Err.Protocol_ExceededReceivingMaxDataLength, id);
                case ReplyStatus.EngineNotRunning:
                    return Err.Protocol_EngineNotRunning;
                case ReplyStatus.ExecTimeout:
                    return CommErr.SetErr(Err.Protocol_ExeCmdTimeout, id);
                default:
                    return CommErr.SetErr(Err.Protocol_ExeCmdError, id, (byte)status);
            }
        }

        /// <summary>
        /// The device no longer knows our session (it restarted): the link is closed and the master told
        /// </summary>
        Err SessionLost(ushort deviceSession)
        {
            connected = false;
            Interlocked.Exchange(ref connectionLost, 1);
            channel.Disconnect();

            return CommErr.SetErr(Err.Master_NotConnected, session, deviceSession);
        }

        /// <summary>
        /// After a channel error, a link that went down means the connection is lost
        /// </summary>
        Err CheckLink(Err err)
        {
            if (connected && !channel.Connected)
            {
                connected = false;
                Interlocked.Exchange(ref connectionLost, 1);
            }

            return err;
        }

        void Channel_ConnectionStatusChanged(object sender, ConnectionStatus status)
        {
            if (status == ConnectionStatus.Disconnected && connected)
            {
                connected = false;
                Interlocked.Exchange(ref connectionLost, 1);
                NotifyConnectionLost();
            }
        }

        /// <summary>
        /// Tells the master once that the connection was lost (outside the channel lock)
        /// </summary>
        void NotifyConnectionLost()
        {
            if (Interlocked.Exchange(ref connectionLost, 0) == 1)
                onDisconnect?.Invoke();
        }

        class Batch
        {
            public Err Error = Err.Ok;
        }

        class QueuedCmd
        {
            public CommCmd Cmd;
            public Batch Batch;
            public long Order;
            public bool Done;
        }
    }
}
