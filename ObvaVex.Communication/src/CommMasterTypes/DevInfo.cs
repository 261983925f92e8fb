namespace ObvaVex.Communication.CommMasterTypes
{
    /// <summary>The device information block of the RT info (48 bytes), kept as received.</summary>
    public class DevInfo
    {
        private readonly byte[] data;

        public DevInfo(byte[] data)
        {
            this.data = (byte[])data.Clone();
        }
    }
}
