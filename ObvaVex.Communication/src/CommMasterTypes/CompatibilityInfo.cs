using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The protocol version a device speaks (reply of GetCompatibilityInfo, 8 bytes, little-endian): major u16,
    /// minor u16, patch u16, <see cref="CompatibilityFlags"/> u16.
    /// </summary>
    public struct CompatibilityInfo
    {
        /// <summary>What the device's runtime needs from the app.</summary>
        [Flags]
        public enum CompatibilityFlags : ushort
        {
            /// <summary>The runtime runs on a 64-bit CPU.</summary>
            Cpu64bit = 0x0001,
        }

        public CompatibilityInfo(byte[] data)
        {
            MajorCompatibilityVersion = BitConverter.ToUInt16(data, 0);
            MinorCompatibilityVersion = BitConverter.ToUInt16(data, 2);
            PatchCompatibilityVersion = BitConverter.ToUInt16(data, 4);
            Flags = (CompatibilityFlags)BitConverter.ToUInt16(data, 6);
        }

        public ushort MajorCompatibilityVersion { get; }

        public ushort MinorCompatibilityVersion { get; }

        public ushort PatchCompatibilityVersion { get; }

        public CompatibilityFlags Flags { get; }
    }
}
