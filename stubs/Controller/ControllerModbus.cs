// Stands in for the controller device: its plain Modbus slave (report slave id, holding registers, file records, date and time).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Controller
{
    /// <summary>
    /// Answers plain Modbus requests (a PDU: function code and data) as the device does:
    /// 3/4 read and 6/16 write holding registers (register n is bytes 2n, 2n+1 of the application memory, big-endian);
    /// 17 report slave id (identity block and the Standard and Applica sections the app reads);
    /// 20 read file record (file 11 commissioning info, 1000 logs, 3000 alarm history ..., each the bytes of the file
    /// given by --file N=path; record r is bytes 2r, 2r+1; the last record is padded with zero);
    /// 69 date and time (ASCII yyyy-MM-ddTHH:mm:ss, the device clock); the boot loader's requests (ControllerModbus.BootLoader.cs).
    /// Anything else gets exception 1.
    /// </summary>
    public partial class ControllerModbus
    {
        public const byte ReadHolding = 3, ReadInput = 4, WriteSingle = 6, WriteMultiple = 16, ReportSlaveId = 17, ReadFileRecord = 20, DateTime = 69;
        const byte IllegalFunction = 1, IllegalAddress = 2, IllegalValue = 3;
        const int MaxPdu = 253;

        /// <summary>Hardware code reported (0x01E9 would mean "in the bootloader")</summary>
        public const ushort HardwareCode = 0x0102;
        public const ushort MachineType = 1;

        readonly ControllerDevice device;
        readonly Dictionary<ushort, byte[]> files = new Dictionary<ushort, byte[]>();

        public ControllerModbus(ControllerDevice device)
        {
            this.device = device;
            foreach (var file in device.Settings.Files)
                files[file.Key] = File.ReadAllBytes(file.Value);
        }

        /// <summary>Function codes this slave serves</summary>
        public static bool Serves(byte function) => function == ReadHolding || function == ReadInput || function == WriteSingle
            || function == WriteMultiple || function == ReportSlaveId || function == ReadFileRecord || function == WriteFileRecord || function == DateTime;

        /// <summary>The answer PDU to <paramref name="pdu"/>, an exception answer when it cannot be served</summary>
        public byte[] Execute(byte node, byte[] pdu)
        {
            byte function = pdu[0];
            if (!device.Settings.PlainModbus)
                return Exception(function, IllegalFunction);
            try
            {
                if (BootLoader(pdu) is byte[] bootLoaderAnswer)
                    return bootLoaderAnswer;
                switch (function)
                {
                    case ReadHolding:
                    case ReadInput:
                    {
                        int start = Get16(pdu, 1), count = Get16(pdu, 3);
                        if (count < 1 || count > 125) return Exception(function, IllegalValue);
                        if (!InMemory(start, count)) return Exception(function, IllegalAddress);
                        var reply = new byte[2 + count * 2];
                        reply[0] = function;
                        reply[1] = (byte)(count * 2);
                        lock (device.Memory)
                            Buffer.BlockCopy(device.Memory, start * 2, reply, 2, count * 2);
                        return reply;
                    }

                    case WriteSingle:
                    {
                        int address = Get16(pdu, 1);
                        if (!InMemory(address, 1)) return Exception(function, IllegalAddress);
                        lock (device.Memory)
                            Buffer.BlockCopy(pdu, 3, device.Memory, address * 2, 2);
                        return pdu.Take(5).ToArray();
                    }

                    case WriteMultiple:
                    {
                        int start = Get16(pdu, 1), count = Get16(pdu, 3);
                        if (count < 1 || count > 123 || pdu[5] != count * 2 || pdu.Length < 6 + count * 2) return Exception(function, IllegalValue);
                        if (!InMemory(start, count)) return Exception(function, IllegalAddress);
                        lock (device.Memory)
                            Buffer.BlockCopy(pdu, 6, device.Memory, start * 2, count * 2);
                        return pdu.Take(5).ToArray();
                    }

                    case ReportSlaveId:
                    {
                        var data = SlaveId(node);
                        return new[] { function, (byte)data.Length }.Concat(data).ToArray();
                    }

                    case ReadFileRecord:
                        return ReadFile(pdu);

                    case DateTime:
                    {
                        var text = Encoding.ASCII.GetBytes(device.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                        return new[] { function, (byte)text.Length }.Concat(text).ToArray();
                    }

                    default:
                        return Exception(function, IllegalFunction);
                }
            }
            catch (IndexOutOfRangeException)
            {
                return Exception(function, IllegalValue);
            }
        }

        /// <summary>Sub-requests of 7 bytes (reference type 6, file, record, length in registers); the answer has one sub-answer each</summary>
        byte[] ReadFile(byte[] pdu)
        {
            int byteCount = pdu[1];
            if (byteCount < 7 || byteCount % 7 != 0 || pdu.Length < 2 + byteCount) return Exception(ReadFileRecord, IllegalValue);

            var answer = new List<byte>();
            for (int i = 2; i < 2 + byteCount; i += 7)
            {
                int file = Get16(pdu, i + 1), record = Get16(pdu, i + 3), length = Get16(pdu, i + 5);
                if (pdu[i] != 6 || length < 1) return Exception(ReadFileRecord, IllegalValue);
                if (!files.TryGetValue((ushort)file, out var content) || record * 2 >= content.Length) return Exception(ReadFileRecord, IllegalAddress);

                var data = new byte[length * 2];
                Buffer.BlockCopy(content, record * 2, data, 0, Math.Min(data.Length, content.Length - record * 2));
                answer.Add((byte)(1 + data.Length));
                answer.Add(6);
                answer.AddRange(data);
            }

            if (2 + answer.Count > MaxPdu) return Exception(ReadFileRecord, IllegalValue);
            return new[] { ReadFileRecord, (byte)answer.Count }.Concat(answer).ToArray();
        }

        /// <summary>
        /// Identity, big-endian: node, run (FF), hardware code, machine type, firmware release, boot release, application
        /// code (u32), application release, 4 spare, section count; then sections [type][version][length u16][payload]:
        /// Standard (3: serial u64) and Applica (4: project, OEM, override OEM guids, machine code, override machine code,
        /// release (16 ASCII each), layout id u16, layout CRC 4 bytes, unit zone u8)
        /// </summary>
        byte[] SlaveId(byte node)
        {
            var data = new List<byte> { node, (byte)(InBootLoader ? 0 : 0xFF) };
            data.AddRange(Big16(InBootLoader ? BootModeHardwareCode : HardwareCode));
            data.AddRange(Big16(MachineType));
            data.AddRange(Big16(FirmwareRelease));
            data.AddRange(Big16(100));
            data.AddRange(new byte[] { 0, 0, 0, 1 });
            data.AddRange(Big16(100));
            data.AddRange(new byte[4]);
            data.Add(2);

            var standard = Enumerable.Range(0, 8).Select(i => (byte)(device.Settings.DeviceId >> (56 - 8 * i))).ToArray();
            AddSection(data, 3, standard);

            var applica = new List<byte>();
            applica.AddRange(device.ProjectId.ToByteArray());
            applica.AddRange(device.Settings.OemId.ToByteArray());
            applica.AddRange(Guid.Empty.ToByteArray());
            applica.AddRange(Text16("STANDIN"));
            applica.AddRange(Text16(""));
            applica.AddRange(Text16("1.0.0"));
            applica.AddRange(Big16(1));
            applica.AddRange(new byte[] { 0xCA, 0xFE, 0xBA, 0xBE });
            applica.Add(0);
            AddSection(data, 4, applica.ToArray());

            return data.ToArray();
        }

        static void AddSection(List<byte> data, byte type, byte[] payload)
        {
            data.Add(type);
            data.Add(1);
            data.AddRange(Big16((ushort)payload.Length));
            data.AddRange(payload);
        }

        static byte[] Text16(string text)
        {
            var bytes = new byte[16];
            Encoding.ASCII.GetBytes(text, 0, Math.Min(16, text.Length), bytes, 0);
            return bytes;
        }

        bool InMemory(int start, int count) => (start + count) * 2 <= device.Memory.Length;

        static byte[] Exception(byte function, byte code) => new[] { (byte)(function | 0x80), code };

        static int Get16(byte[] b, int i) => (b[i] << 8) | b[i + 1];

        static byte[] Big16(ushort v) => new[] { (byte)(v >> 8), (byte)v };
    }
}
