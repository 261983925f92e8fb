// Stands in for the controller device: one TCP connection, in the framing (encapsulation) the app chose, or plain Modbus.
using System;
using System.IO;
using System.Linq;

namespace Controller
{
    /// <summary>
    /// Serves one connection until it closes. The framing is told by the first four bytes:
    /// FF FF 00 00 is the raw configuration probe (encapsulation None: bare command messages),
    /// [seq][FF][02 00] a Frames Config frame, [transaction u16][00 00] Modbus TCP, [node][100] Modbus RTU,
    /// [node][function] plain Modbus RTU (a function <see cref="ControllerModbus"/> serves). Over Modbus TCP each frame
    /// whose function is not 100 is a plain Modbus request, answered by <see cref="ControllerModbus"/>; so is, between
    /// Frames frames, a plain Modbus RTU request (its function code where the frame type would be).
    /// The framed encapsulations split long messages in First/Middle/Last frames: the device acks each request
    /// First/Middle frame with an empty frame of that type, and sends a long reply frame by frame, each after the
    /// app's Continue frame. Replies carry the sequence id (and Modbus node and transaction id) of the last frame received.
    /// </summary>
    class ControllerLink
    {
        enum Framing { None, Frames, ModbusRtu, ModbusTcp, PlainRtu }

        enum FrameType : byte
        {
            Single = 0, First = 1, Middle = 2, Last = 3,
            ContinueFirst = 11, ContinueMiddle = 12, ContinueLast = 13,
            Config = 0xFF,
        }

        class Frame
        {
            public byte Seq;
            public FrameType Type;
            public byte[] Payload;
        }

        const byte ModbusFunction = 100;
        const int ModbusMaxFrame = 256;

        readonly ControllerDevice device;
        readonly Stream stream;
        byte[] pending = new byte[0];
        Framing framing;
        int frameSize;
        byte node;
        ushort transaction;

        public ControllerLink(ControllerDevice device, Stream stream)
        {
            this.device = device;
            this.stream = stream;
        }

        /// <summary>Serves requests until the connection closes (then throws EndOfStreamException or IOException)</summary>
        public void Run()
        {
            pending = ReadExactly(4);
            framing = Detect(pending);
            frameSize = device.Settings.FrameSize;

            if (framing == Framing.None)
                RunRaw();
            else if (framing == Framing.PlainRtu)
                RunPlainRtu();
            else
                RunFrames();
        }

        Framing Detect(byte[] b)
        {
            if (b[0] == 0xFF && b[1] == 0xFF && b[2] == 0 && b[3] == 0)
                return Framing.None;
            if (b[1] == 0xFF && b[2] == 2 && b[3] == 0)
                return Framing.Frames;
            if (b[2] == 0 && b[3] == 0)
            {
                // an RTU read or single write from address 0 starts like an MBAP header: its 8 bytes end in their CRC
                if (b[1] >= 1 && b[1] <= 6)
                {
                    pending = new byte[0];
                    pending = b.Concat(ReadExactly(4)).ToArray();
                    if (BitConverter.ToUInt16(pending, 6) == Crc16Modbus(pending, 6))
                        return Framing.PlainRtu;
                }
                return Framing.ModbusTcp;
            }
            if (b[1] == ModbusFunction)
                return Framing.ModbusRtu;
            if (ControllerModbus.Serves(b[1]))
                return Framing.PlainRtu;
            return Framing.None;
        }

        /// <summary>Serves plain Modbus RTU requests (one when <paramref name="once"/>): the length of each follows from its function code</summary>
        void RunPlainRtu(bool once = false)
        {
            do
            {
                var head = ReadExactly(2);
                byte[] rest;
                switch (head[1])
                {
                    case ControllerModbus.ReadHolding:
                    case ControllerModbus.ReadInput:
                    case ControllerModbus.WriteSingle:
                        rest = ReadExactly(4);
                        break;
                    case ControllerModbus.WriteMultiple:
                        rest = ReadExactly(5);
                        rest = rest.Concat(ReadExactly(rest[4])).ToArray();
                        break;
                    case ControllerModbus.ReadFileRecord:
                    case ControllerModbus.WriteFileRecord:
                        rest = ReadExactly(1);
                        rest = rest.Concat(ReadExactly(rest[0])).ToArray();
                        break;
                    case ControllerModbus.ReportSlaveId:
                    case ControllerModbus.DateTime:
                        rest = new byte[0];
                        break;
                    default:
                        // cannot tell where the frame ends: drop what has come
                        pending = new byte[0];
                        continue;
                }

                var body = head.Concat(rest).ToArray();
                var crc = ReadExactly(2);
                if (BitConverter.ToUInt16(crc, 0) != Crc16Modbus(body, body.Length) || !PlainAddressed(body[0]))
                    continue;

                var reply = new[] { body[0] }.Concat(device.Modbus.Execute(body[0], body.Skip(1).ToArray())).ToArray();
                Write(reply.Concat(BitConverter.GetBytes(Crc16Modbus(reply, reply.Length))).ToArray());
            } while (!once);
        }

        bool PlainAddressed(byte address) => device.Settings.ModbusNode < 0 || address == device.Settings.ModbusNode;

        void RunRaw()
        {
            while (true)
            {
                var head = ReadExactly(4);

                if (head[0] == 0xFF && head[1] == 0xFF && head[2] == 0 && head[3] == 0)
                {
                    Write(device.GetConfiguration(frameSize));
                    continue;
                }

                var length = ReadExactly(2);
                var body = ReadExactly(BitConverter.ToUInt16(length, 0));

                var request = new byte[ControllerDevice.HeaderSize + body.Length];
                Buffer.BlockCopy(head, 0, request, 0, 4);
                Buffer.BlockCopy(length, 0, request, 4, 2);
                Buffer.BlockCopy(body, 0, request, ControllerDevice.HeaderSize, body.Length);

                Write(device.Execute(request));
            }
        }

        void RunFrames()
        {
            while (true)
            {
                var frame = ReadFrame();
                if (frame == null)
                    continue;

                switch (frame.Type)
                {
                    case FrameType.Config:
                        int requested = (frame.Payload.Length >= 2) ? (frame.Payload[0] << 8) | frame.Payload[1] : 0;
                        frameSize = (requested > 0) ? Math.Min(requested, device.Settings.FrameSize) : device.Settings.FrameSize;
                        if (framing != Framing.Frames)
                            frameSize = Math.Min(frameSize, ModbusMaxFrame);
                        WriteFrame(frame.Seq, FrameType.Config, device.GetConfiguration(frameSize));
                        break;

                    case FrameType.Single:
                        Answer(device.Execute(frame.Payload), frame.Seq);
                        break;

                    case FrameType.First:
                        var message = ReceiveLongRequest(frame, out byte lastSeq);
                        if (message != null)
                            Answer(device.Execute(message), lastSeq);
                        break;

                    // a stray Continue or ack is dropped
                }
            }
        }

        /// <summary>Collects a request sent in First/Middle/Last frames; null if it breaks off</summary>
        byte[] ReceiveLongRequest(Frame first, out byte lastSeq)
        {
            lastSeq = first.Seq;
            if (first.Payload.Length < 4)
                return null;

            long total = BitConverter.ToUInt32(first.Payload, 0);
            var message = new MemoryStream();
            message.Write(first.Payload, 4, first.Payload.Length - 4);
            WriteFrame(first.Seq, FrameType.First, new byte[0]);

            while (true)
            {
                var frame = ReadFrame();
                if (frame == null)
                    continue;

                lastSeq = frame.Seq;
                if (frame.Type != FrameType.Middle && frame.Type != FrameType.Last)
                    return null;

                message.Write(frame.Payload, 0, frame.Payload.Length);

                if (frame.Type == FrameType.Last)
                    return (message.Length == total) ? message.ToArray() : null;

                WriteFrame(frame.Seq, FrameType.Middle, new byte[0]);
            }
        }

        /// <summary>Sends a reply: one Single frame, or First/Middle/Last frames each after the app's Continue</summary>
        void Answer(byte[] reply, byte seq)
        {
            int maxPayload = frameSize - HeaderSize - FooterSize;

            if (reply.Length <= maxPayload)
            {
                WriteFrame(seq, FrameType.Single, reply);
                return;
            }

            int pos = maxPayload - 4;
            var first = new byte[maxPayload];
            Buffer.BlockCopy(BitConverter.GetBytes((uint)reply.Length), 0, first, 0, 4);
            Buffer.BlockCopy(reply, 0, first, 4, pos);
            WriteFrame(seq, FrameType.First, first);

            while (pos < reply.Length)
            {
                var next = ReadFrame();
                if (next == null)
                    continue;
                if (next.Type != FrameType.ContinueFirst && next.Type != FrameType.ContinueMiddle)
                    return;

                int count = Math.Min(maxPayload, reply.Length - pos);
                var chunk = new byte[count];
                Buffer.BlockCopy(reply, pos, chunk, 0, count);
                pos += count;

                WriteFrame(next.Seq, (pos < reply.Length) ? FrameType.Middle : FrameType.Last, chunk);
            }
        }

        int HeaderSize => framing == Framing.Frames ? 4 : framing == Framing.ModbusRtu ? 5 : 11;

        int FooterSize => framing == Framing.ModbusRtu ? 2 : 0;

        /// <summary>Reads one frame; null for a frame to ignore (bad CRC, other function or node)</summary>
        Frame ReadFrame()
        {
            switch (framing)
            {
                case Framing.Frames:
                {
                    var header = ReadExactly(4);
                    if (!Enum.IsDefined(typeof(FrameType), header[1]) && ControllerModbus.Serves(header[1]))
                    {
                        // a plain Modbus RTU request between the frames (the app's own Modbus requests on the same link)
                        pending = header.Concat(pending).ToArray();
                        RunPlainRtu(once: true);
                        return null;
                    }
                    return new Frame { Seq = header[0], Type = (FrameType)header[1], Payload = ReadExactly(BitConverter.ToUInt16(header, 2)) };
                }

                case Framing.ModbusRtu:
                {
                    var header = ReadExactly(5);
                    var payload = ReadExactly(header[4]);
                    var crc = ReadExactly(2);

                    var all = new byte[5 + payload.Length];
                    Buffer.BlockCopy(header, 0, all, 0, 5);
                    Buffer.BlockCopy(payload, 0, all, 5, payload.Length);
                    if (BitConverter.ToUInt16(crc, 0) != Crc16Modbus(all, all.Length))
                        return null;

                    return ModbusFrame(all);
                }

                default:
                {
                    var mbap = ReadExactly(6);
                    var body = ReadExactly((mbap[4] << 8) | mbap[5]);
                    if (body.Length >= 2 && body[1] != ModbusFunction)
                    {
                        // plain Modbus TCP: answer with the same transaction id and unit
                        if (PlainAddressed(body[0]))
                        {
                            var pdu = device.Modbus.Execute(body[0], body.Skip(1).ToArray());
                            Write(mbap.Take(4).Concat(new[] { (byte)((pdu.Length + 1) >> 8), (byte)(pdu.Length + 1), body[0] }).Concat(pdu).ToArray());
                        }
                        return null;
                    }
                    if (body.Length < 5 || body.Length < 5 + body[4])
                        return null;

                    var frame = ModbusFrame(body);
                    if (frame != null)
                        transaction = BitConverter.ToUInt16(mbap, 0);
                    return frame;
                }
            }
        }

        /// <summary>[node][function][seq][type][length u8][payload], if addressed to this device</summary>
        Frame ModbusFrame(byte[] body)
        {
            int wanted = device.Settings.ModbusNode;
            bool addressed = wanted < 0 || body[0] == wanted || (body[0] == 0 && device.RepliesToBroadcast);
            if (body[1] != ModbusFunction || !addressed)
                return null;

            node = body[0];
            var payload = new byte[body[4]];
            Buffer.BlockCopy(body, 5, payload, 0, payload.Length);
            return new Frame { Seq = body[2], Type = (FrameType)body[3], Payload = payload };
        }

        void WriteFrame(byte seq, FrameType type, byte[] payload)
        {
            if (framing == Framing.Frames)
            {
                var frame = new byte[4 + payload.Length];
                frame[0] = seq;
                frame[1] = (byte)type;
                Buffer.BlockCopy(BitConverter.GetBytes((ushort)payload.Length), 0, frame, 2, 2);
                Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
                Write(frame);
                return;
            }

            var body = new byte[5 + payload.Length];
            body[0] = node;
            body[1] = ModbusFunction;
            body[2] = seq;
            body[3] = (byte)type;
            body[4] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, body, 5, payload.Length);

            if (framing == Framing.ModbusRtu)
            {
                var frame = new byte[body.Length + 2];
                Buffer.BlockCopy(body, 0, frame, 0, body.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(Crc16Modbus(body, body.Length)), 0, frame, body.Length, 2);
                Write(frame);
            }
            else
            {
                var frame = new byte[6 + body.Length];
                Buffer.BlockCopy(BitConverter.GetBytes(transaction), 0, frame, 0, 2);
                frame[4] = (byte)(body.Length >> 8);
                frame[5] = (byte)body.Length;
                Buffer.BlockCopy(body, 0, frame, 6, body.Length);
                Write(frame);
            }
        }

        /// <summary>CRC-16/MODBUS of the first <paramref name="length"/> bytes</summary>
        internal static ushort Crc16Modbus(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)(((crc & 1) != 0) ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        byte[] ReadExactly(int count)
        {
            var data = new byte[count];
            int done = Math.Min(count, pending.Length);

            Buffer.BlockCopy(pending, 0, data, 0, done);
            var rest = new byte[pending.Length - done];
            Buffer.BlockCopy(pending, done, rest, 0, rest.Length);
            pending = rest;

            stream.ReadExactly(data, done, count - done);
            return data;
        }

        void Write(byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }
    }
}
