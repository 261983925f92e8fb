using System;

namespace ObvaVex.Targeting
{
    /// <summary>The binaries that a smart packet holds.</summary>
    [Flags]
    public enum SmartPacketBinary
    {
        None = 0,
        Boot = 1,
        Firmware = 2,
        Application = 4,
    }

    /// <summary>The state of one binary of a smart packet with respect to a device.</summary>
    public enum SmartPacketBinaryStatus
    {
        Unknown,
        NotPresent,
        Present,
        Invalid,
        Incompatible,
        /// <summary>Present, as the callers that read the binary's version name it.</summary>
        Ok = Present,
    }
}
