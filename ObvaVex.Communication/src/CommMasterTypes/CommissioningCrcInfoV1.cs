namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The commissioning CRC information of devices up to compatibility 1.6 (RT option CommissioningCrc, 16 bytes), kept as received.</summary>
    public class CommissioningCrcInfoV1
    {
        public CommissioningCrcInfoV1(byte[] data)
        {
            Data = (byte[])data.Clone();
        }

        /// <summary>The received bytes.</summary>
        internal byte[] Data { get; }
    }
}
