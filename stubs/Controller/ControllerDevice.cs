// Stands in for the controller device: its state (session, memory, options) and the commands it answers.
using System;
using System.Collections.Generic;
using System.Text;

namespace Controller
{
    /// <summary>
    /// The device behind the framing: executes one command message and builds the reply.
    /// 
    /// Message (little-endian): request [command u8][flags u8][session u16][length u16][data],
    /// reply [command u8][status u8][session u16][length u16][data]. Flags bit 0 (compact) binds the command to the
    /// session: a compact command with another session than <see cref="SessionId"/> is refused (WrongSession),
    /// except GetRTInfo/GetRTInfoExtended, which give the session. Memory data is XOR'ed with the session's low byte
    /// (0x27 at compatibility 1.3) from compatibility 1.3 on.
    /// </summary>
    public partial class ControllerDevice
    {
        /// <summary>Reply status byte</summary>
        public enum Status : byte
        {
            Ok = 0,
            UnknownCommand = 1,
            WrongSession = 2,
            ExecError = 3,
            RequestTooLong = 4,
            ReplyTooLong = 5,
        }

        /// <summary>Address of the first byte of memory</summary>
        public const uint BaseAddress = 0x00010000;

        public const int HeaderSize = 6;

        const byte FlagCompact = 0x01;
        const int SegmentCount = 8;

        // command ids
        const byte GetRTInfo = 0x03, GetProjectInfo = 0x05, GetFwVer = 0x06, GetCompatibilityInfo = 0x07, GetDevStatus = 0x09,
                   GetMemory = 0x0F, GetMemoryInfo = 0x10, GetRTInfoExtended = 0x17, GetMemoryMulti = 0x19, SetMemory = 0x1A,
                   SetMemoryMulti = 0x1B, SetMemoryBitMulti = 0x1D, GetOption = 0x46, SetOption = 0x47;

        // runtime options (RTOptions) and their sizes
        const byte OptBreakTasksMode = 0, OptControllerFeatures = 1, OptOemInfo = 3, OptReplyToBroadCast = 4, OptTimeUTC = 5,
                   OptCommissioningCrc = 6, OptContainerInfo = 9, OptLastErrorInfo = 10, OptSnapShotNumber = 11, OptSignature = 12,
                   OptIsDefaultApp = 15;

        readonly object sync = new object();
        readonly Random random = new Random();
        readonly Dictionary<byte, byte[]> options = new Dictionary<byte, byte[]>();
        /// <summary>
        /// In this stub the device clock is the host clock plus this offset. Setting TimeUTC moves
        /// the offset, and reading TimeUTC rebuilds the option's bytes from it.
        /// </summary>
        TimeSpan clockOffset;

        public ControllerSettings Settings { get; }

        /// <summary>Current session; changes on <see cref="ResetSession"/></summary>
        public ushort SessionId { get; private set; }

        /// <summary>Application memory, plain (not XOR'ed), from <see cref="BaseAddress"/></summary>
        public byte[] Memory { get; }

        /// <summary>Id of the application on the device</summary>
        public Guid ProjectId { get; } = Guid.NewGuid();

        /// <summary>The plain Modbus slave, over the same memory</summary>
        public ControllerModbus Modbus { get; }

        /// <summary>The device clock (set through the TimeUTC option)</summary>
        public DateTime Now
        {
            get { lock (sync) return DateTime.Now + clockOffset; }
        }

        public ControllerDevice(ControllerSettings settings)
        {
            Settings = settings;
            Memory = new byte[settings.MemorySize];

            var compat = settings.Compatibility;
            options[OptBreakTasksMode] = new byte[1];
            options[OptControllerFeatures] = new byte[2];
            options[OptOemInfo] = new byte[128];
            Buffer.BlockCopy(settings.OemId.ToByteArray(), 0, options[OptOemInfo], 0, 16);
            options[OptReplyToBroadCast] = new byte[1];
            options[OptTimeUTC] = new byte[4];
            options[OptCommissioningCrc] = new byte[(compat.Major == 1 && compat.Minor <= 6) ? 16 : 22];
            options[OptContainerInfo] = new byte[8];
            options[OptLastErrorInfo] = new byte[16];
            options[OptSnapShotNumber] = new byte[4];
            options[OptSignature] = new byte[16];
            options[OptIsDefaultApp] = new byte[1];

            ResetSession();
            LoadBlocks();
            Modbus = new ControllerModbus(this);
        }

        /// <summary>Starts a new session, as the device does when it restarts: the app's session is then refused</summary>
        public void ResetSession()
        {
            lock (sync)
            {
                ushort next;
                // The new session is never 0 and never equal to the last one, so compact commands
                // sent with the former session get WrongSession.
                do next = (ushort)random.Next(1, ushort.MaxValue + 1); while (next == SessionId);
                SessionId = next;
            }
        }

        /// <summary>True when the broadcast node (0) gets answers</summary>
        public bool RepliesToBroadcast
        {
            get { lock (sync) return options[OptReplyToBroadCast][0] != 0; }
        }

        /// <summary>The configuration the device reports (12 bytes + extra data), for the given frame size</summary>
        public byte[] GetConfiguration(int frameSize)
        {
            var config = new byte[12 + 1];
            Put16(config, 2, 1);                                   // version
            Put16(config, 4, (ushort)frameSize);
            Put16(config, 6, (ushort)Settings.MaxMessageSize);     // max message the device receives
            Put16(config, 8, (ushort)Settings.MaxMessageSize);     // max message the device sends
            Put16(config, 10, 1);                                  // extra data: one flags byte (no encapsulation forced)
            return config;
        }

        /// <summary>Executes a command message and returns the reply message</summary>
        public byte[] Execute(byte[] request)
        {
            lock (sync)
            {
                if (request.Length < HeaderSize)
                    return Reply(request.Length > 0 ? request[0] : (byte)0, Status.ExecError, null);

                byte command = request[0];
                bool compact = (request[1] & FlagCompact) != 0;
                ushort session = BitConverter.ToUInt16(request, 2);
                int length = BitConverter.ToUInt16(request, 4);

                if (request.Length > Settings.MaxMessageSize)
                    return Reply(command, Status.RequestTooLong, null);
                if (HeaderSize + length != request.Length)
                    return Reply(command, Status.ExecError, null);
                if (compact && session != SessionId && command != GetRTInfo && command != GetRTInfoExtended)
                    return Reply(command, Status.WrongSession, null);

                var data = new byte[length];
                Buffer.BlockCopy(request, HeaderSize, data, 0, length);

                byte[] result;
                Status status;
                try
                {
                    status = Dispatch(command, data, out result);
                }
                catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException)
                {
                    // parameters shorter than the command needs, or memory out of range
                    status = Status.ExecError;
                    result = null;
                }

                if (status == Status.Ok && HeaderSize + (result?.Length ?? 0) > Settings.MaxMessageSize)
                    status = Status.ReplyTooLong;

                return Reply(command, status, status == Status.Ok ? result : null);
            }
        }

        Status Dispatch(byte command, byte[] data, out byte[] result)
        {
            result = new byte[0];
            var compat = Settings.Compatibility;

            switch (command)
            {
                case GetCompatibilityInfo:
                    result = new byte[8];
                    Put16(result, 0, (ushort)compat.Major);
                    Put16(result, 2, (ushort)compat.Minor);
                    Put16(result, 4, (ushort)Math.Max(0, compat.Build));
                    return Status.Ok;

                case GetRTInfo:
                    result = RTInfo(false);
                    return Status.Ok;

                case GetRTInfoExtended:
                    if (compat < new Version(1, 9, 9))
                        return Status.UnknownCommand;
                    result = RTInfo(true);
                    return Status.Ok;

                case GetDevStatus:
                    // This stub always reports an all-zero device status.
                    result = new byte[6];                          // status flags u16, application tracking clear u32
                    return Status.Ok;

                case GetProjectInfo:
                    // Only the first 16 bytes, the random id made for this run, are filled; the
                    // other 40 stay zero.
                    result = new byte[56];
                    Buffer.BlockCopy(ProjectId.ToByteArray(), 0, result, 0, 16);
                    return Status.Ok;

                case GetFwVer:
                    result = new byte[8];
                    Put32(result, 0, FirmwareVersion);
                    Put32(result, 4, BootloaderVersion);
                    return Status.Ok;

                case GetMemoryInfo:
                    // Memory is split into eight equal segments here. With 65536 bytes, each
                    // segment starts 0x2000 after the previous one, beginning at BaseAddress.
                    result = new byte[SegmentCount * 4 + 4];
                    for (int i = 0; i < SegmentCount; i++)
                        Put32(result, i * 4, BaseAddress + (uint)(i * (Memory.Length / SegmentCount)));
                    Put16(result, SegmentCount * 4, 6);            // sections in use: global, constant, input, output, memory, retain
                    return Status.Ok;

                case GetMemory:
                    result = ReadMemory(Get32(data, 0), Get16(data, 4));
                    return Status.Ok;

                case SetMemory:
                    WriteMemory(Get32(data, 0), data, 6, Get16(data, 4));
                    return Status.Ok;

                case GetMemoryMulti:
                {
                    var parts = new List<byte>();
                    int count = Get16(data, 0);
                    for (int i = 0, pos = 2; i < count; i++, pos += 6)
                        parts.AddRange(ReadMemory(Get32(data, pos), Get16(data, pos + 4)));
                    result = parts.ToArray();
                    return Status.Ok;
                }

                case SetMemoryMulti:
                {
                    int count = Get16(data, 0);
                    for (int i = 0, pos = 2; i < count; i++)
                    {
                        int size = Get16(data, pos + 4);
                        WriteMemory(Get32(data, pos), data, pos + 6, size);
                        pos += 6 + size;
                    }
                    return Status.Ok;
                }

                case SetMemoryBitMulti:
                {
                    int count = Get16(data, 0);
                    for (int i = 0, pos = 2; i < count; i++, pos += 6)
                    {
                        int index = MemoryIndex(Get32(data, pos), 1);
                        byte mask = data[pos + 4];
                        // The value byte is XOR'ed like other memory data, but the mask is used
                        // plain.
                        byte value = (byte)(data[pos + 5] ^ XorKey);
                        Memory[index] = (byte)((Memory[index] & ~mask) | (value & mask));
                    }
                    return Status.Ok;
                }

                case GetOption:
                {
                    byte id = data[0];
                    // An unknown option, or a size other than the stored one, answers the single
                    // byte 0 with status Ok rather than an error status.
                    if (!options.TryGetValue(id, out byte[] value) || value.Length != data[1])
                    {
                        result = new byte[] { 0 };                 // no such option
                        return Status.Ok;
                    }
                    if (id == OptTimeUTC)
                        Put32(value, 0, (uint)(DateTime.Now + clockOffset - new DateTime(1970, 1, 1)).TotalSeconds);
                    result = new byte[1 + value.Length];
                    result[0] = 1;
                    Buffer.BlockCopy(value, 0, result, 1, value.Length);
                    return Status.Ok;
                }

                case SetOption:
                {
                    byte id = data[0];
                    if (!options.TryGetValue(id, out byte[] value) || value.Length != data[1] || data.Length < 2 + value.Length)
                    {
                        result = new byte[] { 0 };
                        return Status.Ok;
                    }
                    Buffer.BlockCopy(data, 2, value, 0, value.Length);
                    if (id == OptTimeUTC)
                        clockOffset = new DateTime(1970, 1, 1).AddSeconds(Get32(value, 0)) - DateTime.Now;
                    result = new byte[] { 1 };
                    return Status.Ok;
                }

                default:
                    return Download(command, data, out result);
            }
        }

        /// <summary>The firmware version reported: 1.0.203, until a firmware is downloaded</summary>
        public uint FirmwareVersion { get; private set; } = 10203;
        const uint BootloaderVersion = 10100; // 1.0.100

        /// <summary>RT info: session u16, DevID 14, DevVer 12, DevFlags u32, DevInfo 48 [, core u8, firmware and boot signatures 9 ASCII each]</summary>
        byte[] RTInfo(bool extended)
        {
            var info = new byte[80 + (extended ? 19 : 0)];
            Put16(info, 0, SessionId);
            Buffer.BlockCopy(BitConverter.GetBytes(Settings.DeviceId), 0, info, 2, 8);
            Put16(info, 10, 1);                                    // family
            Put16(info, 12, 1);                                    // model
            Put32(info, 16, FirmwareVersion);
            Put32(info, 20, BootloaderVersion);
            Put32(info, 28, 0);                                    // DevFlags: no connection security
            var name = Encoding.ASCII.GetBytes("Controller stand-in");
            Buffer.BlockCopy(name, 0, info, 32, name.Length);      // DevInfo
            if (extended)
            {
                info[80] = 0;                                      // core
                Encoding.ASCII.GetBytes("STUBFW01", 0, 8, info, 81);
                Encoding.ASCII.GetBytes("STUBBT01", 0, 8, info, 90);
            }
            return info;
        }

        byte XorKey
        {
            get
            {
                var compat = Settings.Compatibility;
                if (compat.Major != 1 || compat.Minor < 3)
                    return 0;
                // At 1.3 the key is 0x27 whatever the session. At 1.4 with session 0x1234 it is
                // 0x34. Before 1.3, or at any major other than 1, data goes plain.
                return compat.Minor == 3 ? (byte)0x27 : (byte)SessionId;
            }
        }

        byte[] ReadMemory(uint address, int size)
        {
            int index = MemoryIndex(address, size);
            var data = new byte[size];
            byte key = XorKey;
            for (int i = 0; i < size; i++)
                data[i] = (byte)(Memory[index + i] ^ key);
            return data;
        }

        void WriteMemory(uint address, byte[] source, int offset, int size)
        {
            int index = MemoryIndex(address, size);
            if (offset + size > source.Length)
                throw new ArgumentException("data shorter than its size");
            byte key = XorKey;
            for (int i = 0; i < size; i++)
                Memory[index + i] = (byte)(source[offset + i] ^ key);
        }

        int MemoryIndex(uint address, int size)
        {
            long index = (long)address - BaseAddress;
            // The index is computed as a long, so an address below BaseAddress (0x0000FFFF gives
            // -1) or a range past the end is refused rather than wrapping.
            if (index < 0 || index + size > Memory.Length)
                throw new ArgumentException($"memory 0x{address:X8}+{size} out of range");
            return (int)index;
        }

        byte[] Reply(byte command, Status status, byte[] data)
        {
            int length = data?.Length ?? 0;
            var reply = new byte[HeaderSize + length];
            reply[0] = command;
            reply[1] = (byte)status;
            // Every reply carries the current session, which is how GetRTInfo hands a client the
            // session its compact commands must use.
            Put16(reply, 2, SessionId);
            Put16(reply, 4, (ushort)length);
            if (length > 0)
                Buffer.BlockCopy(data, 0, reply, HeaderSize, length);
            return reply;
        }

        static ushort Get16(byte[] data, int offset)
        {
            if (offset + 2 > data.Length)
                throw new ArgumentException("parameters too short");
            return BitConverter.ToUInt16(data, offset);
        }

        static uint Get32(byte[] data, int offset)
        {
            if (offset + 4 > data.Length)
                throw new ArgumentException("parameters too short");
            return BitConverter.ToUInt32(data, offset);
        }

        static void Put16(byte[] data, int offset, ushort value) => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, data, offset, 2);

        static void Put32(byte[] data, int offset, uint value) => Buffer.BlockCopy(BitConverter.GetBytes(value), 0, data, offset, 4);
    }
}
