using System;
using System.Collections.Generic;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The system error log of a device (reply of GetErrLog, 6 bytes per error, little-endian: time u32 in device
    /// time, error code u16).
    /// </summary>
    public class SysErrLog
    {
        private const int EntrySize = 6;

        public SysErrLog()
        {
            SystemErrors = new List<KeyValuePair<DateTime, KeyValuePair<Err, int>>>();
        }

        public SysErrLog(byte[] data) : this()
        {
            for (int offset = 0; offset + EntrySize <= data.Length; offset += EntrySize)
            {
                DateTime time = CommUtils.FromDeviceTime(BitConverter.ToUInt32(data, offset));
                int code = BitConverter.ToUInt16(data, offset + 4);
                SystemErrors.Add(new KeyValuePair<DateTime, KeyValuePair<Err, int>>(time, new KeyValuePair<Err, int>(CommErrorCodes.ConvertTargetErr(code), code)));
            }
        }

        /// <summary>The errors in device order: when, the error and the device's code.</summary>
        public List<KeyValuePair<DateTime, KeyValuePair<Err, int>>> SystemErrors { get; }
    }
}
