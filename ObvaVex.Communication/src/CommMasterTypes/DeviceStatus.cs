using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The state of a device (reply of GetDevStatus, 6 bytes, little-endian): the application status flags u16, then
    /// the application tracking clear u32.
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>The application status flags.</summary>
        [Flags]
        public enum StatusFlag : ushort
        {
            /// <summary>The connection is secured by a password that this connection has not yet proved.</summary>
            SecurityConnectionNotValidated = 0x0001,
        }

        public DeviceStatus()
        {
        }

        public DeviceStatus(byte[] data)
        {
            DevStatus = (StatusFlag)BitConverter.ToUInt16(data, 0);
        }

        public StatusFlag DevStatus { get; set; }

        /// <summary>The session the reply was received in (the protocol refuses replies of another session, so it is the master's one).</summary>
        public ushort SessionID { get; set; }
    }
}
