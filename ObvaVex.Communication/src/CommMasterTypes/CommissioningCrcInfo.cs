using System;

namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>
    /// The commissioning CRC information of a device (RT option CommissioningCrc, 22 bytes), kept as received; the
    /// 16 bytes of the older form are its first 16 bytes, the rest zero.
    /// </summary>
    public class CommissioningCrcInfo
    {
        private const int Size = 22;

        private readonly byte[] data;

        public CommissioningCrcInfo(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }

        public CommissioningCrcInfo(CommissioningCrcInfoV1 info)
        {
            data = new byte[Size];
            Buffer.BlockCopy(info.Data, 0, data, 0, Math.Min(Size, info.Data.Length));
        }
    }
}
