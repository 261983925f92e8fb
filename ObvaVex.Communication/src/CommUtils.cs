using System;

namespace ObvaVex.Communication
{
    /// <summary>Helpers of the device protocol.</summary>
    public static partial class CommUtils
    {
        private static readonly DateTime DeviceEpoch = new DateTime(1970, 1, 1);

        /// <summary>The device's time stamp of <paramref name="time"/>: its wall-clock seconds since 1970-01-01.</summary>
        public static uint ToDeviceTime(DateTime time)
        {
            return (uint)(time - DeviceEpoch).TotalSeconds;
        }

        /// <summary>The wall-clock time of a device time stamp.</summary>
        public static DateTime FromDeviceTime(uint seconds)
        {
            return DeviceEpoch.AddSeconds(seconds);
        }
    }
}
