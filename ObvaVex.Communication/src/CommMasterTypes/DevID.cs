using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The identity of a device (14 bytes of the RT info, little-endian): unique id u64, family id u16, model id u16,
    /// two bytes not read.
    /// </summary>
    public class DevID
    {
        public DevID(byte[] data)
        {
            ID = BitConverter.ToUInt64(data, 0);
            DevFamilyID = BitConverter.ToUInt16(data, 8);
            DevModelID = BitConverter.ToUInt16(data, 10);
        }

        /// <summary>The unique id (serial number) of the device.</summary>
        public ulong ID { get; }

        public ushort DevFamilyID { get; }

        public ushort DevModelID { get; }
    }
}
