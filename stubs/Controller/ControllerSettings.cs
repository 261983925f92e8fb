// Stands in for the controller device: the settings of the stand-in (command line of Program.Main).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Controller
{
    /// <summary>
    /// What the stand-in controller offers: where it listens and what it tells the app about itself
    /// </summary>
    public class ControllerSettings
    {
        /// <summary>Address to listen on (loopback by default)</summary>
        public string Host { get; set; } = "127.0.0.1";

        /// <summary>TCP port; 0 takes a free one (see <see cref="ControllerServer.Port"/>)</summary>
        public int Port { get; set; } = 4122;

        /// <summary>Bytes of application memory; the segments split it in eight equal parts</summary>
        public int MemorySize { get; set; } = 64 * 1024;

        /// <summary>Frame size offered to the Frames encapsulation (Modbus ones use at most 256)</summary>
        public int FrameSize { get; set; } = 1024;

        /// <summary>Max size of a command message, header included, in each direction</summary>
        public int MaxMessageSize { get; set; } = 4096;

        /// <summary>Protocol compatibility version reported (GetCompatibilityInfo)</summary>
        public Version Compatibility { get; set; } = new Version(1, 9, 9);

        /// <summary>Unique id (serial number) of the device</summary>
        public ulong DeviceId { get; set; } = 0x00C0FFEE00000001UL;

        /// <summary>Modbus node the device answers to; -1 answers every node</summary>
        public int ModbusNode { get; set; } = -1;

        /// <summary>OEM id the device reports: over plain Modbus (report slave id) and in its OemInfo option</summary>
        public Guid OemId { get; set; } = new Guid("0e0e0e0e-0000-4000-8000-000000000001");

        /// <summary>False for a device on the binary protocol alone: plain Modbus requests get exception 1</summary>
        public bool PlainModbus { get; set; } = true;

        /// <summary>Files served by Modbus read file record, by file number (11 commissioning info, 1000 logs, 3000 alarm history)</summary>
        public Dictionary<ushort, string> Files { get; } = new Dictionary<ushort, string>();

        /// <summary>
        /// Application blocks the device holds and uploads, by code and sub-code (0x3BB.1 commissioning info, 0x3BB.2
        /// profiles, 0x3BB.4 languages): the file of each block's bytes
        /// </summary>
        public Dictionary<(ushort Code, ushort SubCode), string> Blocks { get; } = new Dictionary<(ushort, ushort), string>();

        /// <summary>
        /// Reads --host, --port, --memory-size, --frame-size, --max-message, --compat (x.y.z), --device-id, --node,
        /// --oem-id (guid), --file N=path (repeatable), --block CODE.SUB=path
        /// (hexadecimal, repeatable), --plain-modbus (on/off)
        /// </summary>
        public static ControllerSettings Parse(string[] args)
        {
            var settings = new ControllerSettings();

            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                string value = (i + 1 < args.Length) ? args[++i] : throw new ArgumentException($"{name} needs a value");

                switch (name)
                {
                    case "--host": settings.Host = value; break;
                    case "--port": settings.Port = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--memory-size": settings.MemorySize = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--frame-size": settings.FrameSize = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--max-message": settings.MaxMessageSize = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--compat": settings.Compatibility = Version.Parse(value); break;
                    case "--device-id": settings.DeviceId = ulong.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--node": settings.ModbusNode = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "--oem-id": settings.OemId = Guid.Parse(value); break;
                    case "--plain-modbus": settings.PlainModbus = value != "off"; break;
                    case "--file":
                        int equals = value.IndexOf('=');
                        if (equals < 1) throw new ArgumentException("--file needs N=path");
                        if (!System.IO.File.Exists(value.Substring(equals + 1))) throw new ArgumentException($"--file {value}: no such file");
                        settings.Files[ushort.Parse(value.Substring(0, equals), CultureInfo.InvariantCulture)] = value.Substring(equals + 1);
                        break;
                    case "--block":
                        string[] block = value.Split(new[] { '=' }, 2);
                        string[] codes = block[0].Replace("0x", "").Split('.');
                        if (block.Length < 2 || codes.Length != 2) throw new ArgumentException("--block needs CODE.SUB=path");
                        if (!System.IO.File.Exists(block[1])) throw new ArgumentException($"--block {value}: no such file");
                        settings.Blocks[(ushort.Parse(codes[0], NumberStyles.HexNumber), ushort.Parse(codes[1], NumberStyles.HexNumber))] = block[1];
                        break;
                    default: throw new ArgumentException($"unknown option {name}");
                }
            }

            if (settings.MaxMessageSize < 64 || settings.MaxMessageSize > ushort.MaxValue)
                throw new ArgumentException("--max-message must be 64..65535");
            if (settings.FrameSize < 64 || settings.FrameSize > ushort.MaxValue)
                throw new ArgumentException("--frame-size must be 64..65535");
            if (settings.MemorySize < 64)
                throw new ArgumentException("--memory-size must be at least 64");

            return settings;
        }
    }
}
