using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The last system error of a device (RT option LastErrorInfo, 16 bytes, little-endian): error code i32, time u32
    /// (device time), POU id u16, two bytes of padding, offset in the POU u32.
    /// </summary>
    public class LastErrorInfo
    {
        public LastErrorInfo(byte[] data)
        {
            Errorcode = BitConverter.ToInt32(data, 0);
            Time = CommUtils.FromDeviceTime(BitConverter.ToUInt32(data, 4));
            PouId = BitConverter.ToUInt16(data, 8);
            PouOffset = BitConverter.ToUInt32(data, 12);
        }

        /// <summary>The device's error code; <see cref="CommErrorCodes.ConvertTargetErr"/> maps it.</summary>
        public int Errorcode { get; }

        public DateTime Time { get; }

        public ushort PouId { get; }

        public uint PouOffset { get; }
    }
}
