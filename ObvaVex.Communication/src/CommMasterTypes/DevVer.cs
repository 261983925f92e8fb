using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The versions on a device (12 bytes of the RT info, little-endian): firmware u32, bootloader u32, four bytes not
    /// read; the extended RT info adds the core and the signatures. A version number is major * 10000 + minor * 1000
    /// + build, as in the binary files.
    /// </summary>
    public class DevVer
    {
        public DevVer(byte[] data)
        {
            Firmware = BitConverter.ToUInt32(data, 0);
            Bootloader = BitConverter.ToUInt32(data, 4);
        }

        public uint Firmware { get; }

        public uint Bootloader { get; }

        /// <summary>The core number, when the device told it.</summary>
        public byte? Core { get; set; }

        public string FirmwareSignature { get; set; }

        public string BootloaderSignature { get; set; }

        /// <summary>The text of a version number: "major.minor.build", the build with three digits (10203 gives "1.0.203").</summary>
        public static string Format(uint version)
        {
            uint major = version / 10000;
            uint minor = version % 10000 / 1000;
            uint build = version % 1000;
            return string.Format("{0}.{1}.{2:000}", major, minor, build);
        }
    }
}
