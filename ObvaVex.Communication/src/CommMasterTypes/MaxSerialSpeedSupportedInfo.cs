using System;
using ObvaVex.Services;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The fastest serial setting a device supports (extra info MaxSerialSpeedSupported, little-endian): baud rate
    /// u32, data bits u8, parity u8, stop bits u8.
    /// </summary>
    public class MaxSerialSpeedSupportedInfo
    {
        public MaxSerialSpeedSupportedInfo(byte[] data)
        {
            Baudrate = (Baudrates)BitConverter.ToUInt32(data, 0);
            Bits = (Bits)data[4];
            Parity = (Parity)data[5];
            StopBits = (StopBits)data[6];
        }

        public Baudrates Baudrate { get; }

        public Bits Bits { get; }

        public Parity Parity { get; }

        public StopBits StopBits { get; }
    }
}
